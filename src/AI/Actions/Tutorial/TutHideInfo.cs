using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutHideInfo : GameAction
	{
		public TutHideInfo()
		{

		}

		override public GameAction Clone()
		{
			var newaction = new TutHideInfo();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Hides the info panel and then finishes.
			Game.serv.tutorial.HideInfo();
			
			Stop(true);
		}
	}
}
