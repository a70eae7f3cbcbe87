/*
 * Zip entry compression method using the zip format codes: 0 stored, 8 Deflate.
 */
namespace Ionic.Zip
{
	public enum CompressionMethod
	{
		None = 0,
		Deflate = 8
	}
}
