using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutHideButtonHighlights : GameAction
	{
		public TutHideButtonHighlights()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutHideButtonHighlights();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Clears the newly-enabled marks on the build buttons.
			Game.ctx.hud.newbuild.ClearAllButtonNewlyEnabledState();
			
			Stop(true);
		}
	}
}
