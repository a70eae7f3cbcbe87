/*
 * Callback choosing a compression level from the local file name and archive name.
 */
using Ionic.Zlib;

namespace Ionic.Zip
{
	public delegate CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);
}
