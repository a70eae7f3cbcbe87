using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutForceHideBuildRibbons : GameAction
	{
		public TutForceHideBuildRibbons()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutForceHideBuildRibbons();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// A sub-ribbon is closed only if one is showing.
			if (Game.ctx.hud.newbuild.ctrl.subshowing) {
				Game.ctx.hud.newbuild.ctrl.SetActiveSubribbon(null);
			}
			
			Stop(true);
		}
	}
}
