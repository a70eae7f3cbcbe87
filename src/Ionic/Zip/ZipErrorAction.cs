/*
 * Response to an error while zipping: throw, skip, retry or raise the error event.
 */
namespace Ionic.Zip
{
	public enum ZipErrorAction
	{
		Throw,
		Skip,
		Retry,
		InvokeErrorEvent
	}
}
