using MideTra.AI;
using Game.UI;

namespace Game.AI.Actions.Tutorial
{
	public class TutSkipFrames : GameAction
	{
		public int count;

		private int _framesLeft;
		
		public TutSkipFrames()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutSkipFrames();
			newaction.count = count;
			return newaction;
		}

		override internal void OnStarted()
		{
			base.OnStarted();

			_framesLeft = count;
		}
		
		override internal void OnUpdate()
		{
			base.OnUpdate();
			
			// Takes count+1 updates to finish: count updates decrement and one more stops. A count
			// of 0 finishes on the first update.
			if (_framesLeft > 0) {
				_framesLeft--;
			} else {
				Stop(true);
			}
		}
	}
}
