using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;
using Game.Session.Sim;

namespace Game.AI.Actions.Tutorial
{
	public class TutForceUnpause : GameAction
	{
		public TutForceUnpause()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutForceUnpause();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			var clock = Game.ctx.clock;

			// Only a UI pause is lifted.
			if (clock.isPausedByUI) {
				clock.ToggleSpeedPaused(true);
			}

			// Any speed above 1x is reset to normal, so the tutorial runs at normal speed.
			if (clock.speedMultiplier > 1f) {
				Game.ctx.clock.SetSpeedNormal();
			}

			Stop(true);
		}
	}
}
