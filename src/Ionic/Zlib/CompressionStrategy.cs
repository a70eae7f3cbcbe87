/*
 * Deflate strategy: default, filtered, or Huffman coding only.
 */
namespace Ionic.Zlib
{
	public enum CompressionStrategy
	{
		Default,
		Filtered,
		HuffmanOnly
	}
}
