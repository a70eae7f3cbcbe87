using Game.Services;
using Game.Util;

namespace Game.UI.Session.Economy {
	/// <summary>
	/// Hint over the locked rent sliders showing time until they unlock.
	/// </summary>
	public class RentPopupMouseover : MouseOvers.TextMouseover {
		public override void RefreshGameObject() {
			var minutes = Game.ctx.sim.economy.GetUnlockMinutes();
			string msg;
			// Zero still counts as locked; only a negative value takes the error text.
			if (minutes >= 0) {
				msg = Loc.Get("ui.mohint.rentlocked", "timelength", Loc.TimeSpanMinutes(minutes));
			} else {
				Logger.Warning("This should be unlocked!");
				msg = Loc.Get("ui.mohint.rentlockerror");
			}
			UIUtil.GetTextMesh(go, "Text").text = msg;
		}
	}
}
