using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutForceDeselect : GameAction
	{
		public TutForceDeselect()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutForceDeselect();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Clears the board selection so later tutorial steps start from nothing selected.
			Game.ctx.board.DoDeselectAll();
			
			Stop(true);
		}
	}
}
