using Game.Session.Assets;
using Game.Components;

namespace Game.Session.Entities.Data {
	public class LayoutSwitcherData {
		public string layoutname;
		/// <summary>
		/// Starts on the sprite default layout.
		/// </summary>
		public LayoutType currenttype = SpriteComponent.DEFAULT_LAYOUT;
	}
}
