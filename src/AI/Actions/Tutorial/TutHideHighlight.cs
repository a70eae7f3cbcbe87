using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutHideHighlight : GameAction
	{
		public TutHideHighlight()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutHideHighlight();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Hides the tutorial highlight and then finishes.
			Game.serv.tutorial.HideHighlight();
			
			Stop(true);
		}
	}
}
