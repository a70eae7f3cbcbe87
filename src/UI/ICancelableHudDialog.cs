/*
 * HUD dialog that handles cancellation; CanCancel reports whether OnCancel may proceed.
 */
using Game.UI;

namespace Game.UI
{
	public interface ICancelableHudDialog
    {
		void OnCancel();

		bool CanCancel();
	}
}
