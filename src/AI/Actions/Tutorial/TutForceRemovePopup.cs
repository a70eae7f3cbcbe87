using System;
using MideTra.AI;
using Game.UI;

namespace Game.AI.Actions.Tutorial
{
	public class TutForceRemovePopup : GameAction
	{
		public enum Type
		{
			All,
			Consultants
		}
		
		public Type type;

		public TutForceRemovePopup()
		{
		}

		override public GameAction Clone()
		{
			var newaction = new TutForceRemovePopup();
			newaction.type = type;
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			switch (type) {
			case Type.All:
				// Pops until no popup is left, which removes nested popups too.
				while (Game.serv.dialogs.TopPopupUnsafe != null) {
					Game.serv.dialogs.RemoveTopPopup();
				}
				break;
			case Type.Consultants:
				Game.ctx.sim.consultants.HidePopup();
				break;
			default:
				Logger.Warning("Unknown type: " + type);
				break;
			}
			
			Stop(true);
		}
	}
}
