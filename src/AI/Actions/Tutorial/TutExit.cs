using MideTra.AI;
using Game.Services;
using Game.Util;

namespace Game.AI.Actions.Tutorial
{
	public class TutExit : GameAction
	{
		public TutExit()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutExit();
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			// Stopping the tutorial is deferred to the next frame, so this action and its script
			// can finish stopping first.
			TimerUtil.RunNextFrame(() => Game.serv.tutorial.StopTutorial(true));
			Stop(true);
		}
	}
}
