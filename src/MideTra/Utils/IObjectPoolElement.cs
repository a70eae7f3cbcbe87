/*
 * Pooled object offering Reset to clear its state for reuse.
 */
namespace MideTra.Utils
{
	public interface IObjectPoolElement
	{
		void Reset();
	}
}
