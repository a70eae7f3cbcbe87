using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutHideLayers : GameAction
	{
		public TutHideLayers()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutHideLayers();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Force-closes all map layers so the tutorial view is not obscured.
			Game.ctx.hud.hudmap.ForceCloseAll();
			
			Stop(true);
		}
	}
}
