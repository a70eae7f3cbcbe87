using Game.UI.Popups;
using Game.UI.MouseOvers;
using UnityEngine;
using Game.Util;

namespace Game.UI.Session
{
	/// <summary>
	/// A mouseover for the "nothing selected" state.
	/// </summary>
	public class HUDPlacementMouseover : BaseMouseOver
	{
		public HUDPlacementMouseover()
		{
		}

		public void ShowMessage(string message, Vector2 pos)
		{
			// Showing must come first so the mouseover's game object exists before its text is
			// set.
			Game.serv.mouseovers.OnMouseOverOrMove(MouseOverType.HUDPlacementMouseover, pos, null, true);
			go.GetTextMesh("Text").text = message;
		}

		public void Hide()
		{
			Game.serv.mouseovers.OnMouseOut(MouseOverType.HUDPlacementMouseover);
		}

		protected override GameObject CreateGameObject()
		{
			GameObject go = UIUtil.MakeUIPrefab(UIPrefab.HUDPlacementMouseover);
			return go;
		}

		/// <summary>
		/// Nothing to refresh; the text is set directly in ShowMessage.
		/// </summary>
		public override void RefreshGameObject()
		{
		}
	}
}
