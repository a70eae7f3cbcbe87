using System;
using MideTra.AI;
using Game.UI;
using Game.Session.Board;
using Game.Session.Input;

namespace Game.AI.Actions.Tutorial
{
	public class TutForceUtilInputMode : GameAction
	{
		public RangeType type;

		public TutForceUtilInputMode()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutForceUtilInputMode();
			
			newaction.type = type;
			
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Replaces the current input mode instead of stacking on it.
			Game.serv.input.Replace(new AddPipeInputMode(type));
			
			Stop(true);
		}
	}
}
