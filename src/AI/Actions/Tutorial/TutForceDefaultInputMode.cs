using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Services;
using Game.UI.Session.Tutorial;
using Game.Session.Input;

namespace Game.AI.Actions.Tutorial
{
	public class TutForceDefaultInputMode : GameAction
	{
		public TutForceDefaultInputMode()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutForceDefaultInputMode();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Keeps a default mode that is already on top.
			DefaultInputMode.Start(force:false);
			
			Stop(true);
		}
	}
}
