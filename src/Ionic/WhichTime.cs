/*
 * Selects which of three file times, atime, mtime or ctime, a check uses.
 */
namespace Ionic
{
	internal enum WhichTime
	{
		atime,
		mtime,
		ctime
	}
}
