using Game.Util;
using Game.UI.MouseOvers;

namespace Game.UI.Session.Ada
{
	/// <summary>
	/// Hover text box; SetText fills it, and RefreshGameObject has nothing to update.
	/// </summary>
	public class AdaMouseover: BaseMouseOver
	{
		public AdaMouseover()
		{
		}

		protected override UnityEngine.GameObject CreateGameObject ()
		{
			return UIUtil.MakeUIPrefab (UIPrefab.AdaMouseOver);
		}

		public override void RefreshGameObject ()
		{
		}

		public void SetText(string text)
		{
			UIUtil.GetTextMesh (go, "Text").text = text;
		}
	}
}
