using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutHideArrow : GameAction
	{
		public TutHideArrow()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutHideArrow();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Hides the tutorial arrow and then finishes.
			Game.serv.tutorial.HideArrow();
			
			Stop(true);
		}
	}
}
