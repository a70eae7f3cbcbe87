/*
 * Flush modes for zlib streams, from none to finish.
 */
namespace Ionic.Zlib
{
	public enum FlushType
	{
		None,
		Partial,
		Sync,
		Full,
		Finish
	}
}
