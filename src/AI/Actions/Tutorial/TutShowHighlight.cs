using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutShowHighlight : GameAction
	{
		public GridPos pos;
		public GridPos size;

		public TutShowHighlight()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutShowHighlight();
			newaction.pos = pos;
			newaction.size = size;
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Any existing highlight is replaced rather than stacked.
			if (Game.serv.tutorial.IsShowingHighlight) {
				Game.serv.tutorial.HideHighlight();
			}
			
			Game.serv.tutorial.ShowHighlight(pos, size);
			
			Stop(true);
		}
	}
}
