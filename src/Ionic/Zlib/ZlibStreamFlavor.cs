/*
 * Stream framing: zlib, raw deflate or gzip, each with a distinct explicit value.
 */
namespace Ionic.Zlib
{
	internal enum ZlibStreamFlavor
	{
		ZLIB = 1950,
		DEFLATE = 1951,
		GZIP = 1952
	}
}
