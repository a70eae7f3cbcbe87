/*
 * What extraction does when the target file exists: throw, overwrite, skip or raise the progress
 * event.
 */
namespace Ionic.Zip
{
	public enum ExtractExistingFileAction
	{
		Throw,
		OverwriteSilently,
		DoNotOverwrite,
		InvokeExtractProgressEvent
	}
}
