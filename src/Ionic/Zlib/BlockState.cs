/*
 * Result of one deflate step: needs more input, block done, or finish started or done.
 */
namespace Ionic.Zlib
{
	internal enum BlockState
	{
		NeedMore,
		BlockDone,
		FinishStarted,
		FinishDone
	}
}
