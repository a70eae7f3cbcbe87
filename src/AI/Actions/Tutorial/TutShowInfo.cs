using System;
using MideTra.AI;
using Game.UI;
using Game.Services;
using Game.UI.Session.Tutorial;

namespace Game.AI.Actions.Tutorial
{
	public class TutShowInfo : GameAction
	{
		public string lockey;
		public TutorialInfoDialog.Type type;
		public bool blocking = false;
		public int portrait;

		public TutShowInfo()
		{

		}

		override public GameAction Clone()
		{
			var newaction = new TutShowInfo();
			newaction.lockey = lockey;
			newaction.type = type;
			newaction.blocking = blocking;
			newaction.portrait = portrait;
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Any existing info panel is replaced first.
			if (Game.serv.tutorial.IsShowingInfo) {
				Game.serv.tutorial.HideInfo();
			}
			
			Game.serv.tutorial.ShowInfo(type, lockey, blocking, portrait);
			
			// A non-blocking panel ends this step at once. A blocking one waits until the panel is
			// closed by any means.
			if (!blocking) {
				Stop(true);
			}
		}
		
		override internal void OnUpdate()
		{
			base.OnUpdate();
			
			if (blocking && !Game.serv.tutorial.IsShowingInfo) {
				Stop(true);
			}
		}
	}
}
