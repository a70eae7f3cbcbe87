/*
 * Deflate routine choice: store, fast or slow.
 */
namespace Ionic.Zlib
{
	internal enum DeflateFlavor
	{
		Store,
		Fast,
		Slow
	}
}
