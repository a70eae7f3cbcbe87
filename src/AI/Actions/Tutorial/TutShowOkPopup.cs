using MideTra.AI;
using Game.UI;
using Game.Services;
using Game.UI.Session.Tutorial;
using Game.UI.Popups;

namespace Game.AI.Actions.Tutorial
{
	public class TutShowOkPopup : GameAction
	{
		public string lockey = null;

		public TutShowOkPopup()
		{

		}

		override public GameAction Clone()
		{
			var newaction = new TutShowOkPopup();
			
			newaction.lockey = lockey;
			
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Ends only when OK is clicked; there is no timeout.
			OkPopup.Show(Loc.Get(lockey), OnClick);
		}
		
		private void OnClick()
		{
			Stop(true);
		}
	}
}
