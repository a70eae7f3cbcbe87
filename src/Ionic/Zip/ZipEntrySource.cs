/*
 * Where a zip entry's data comes from, such as file system, stream, archive or delegate.
 */
namespace Ionic.Zip
{
	public enum ZipEntrySource
	{
		None,
		FileSystem,
		Stream,
		ZipFile,
		WriteDelegate,
		JitStream,
		ZipOutputStream
	}
}
