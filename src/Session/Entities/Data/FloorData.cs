using Game.Session.Assets;
using Game.Components;


namespace Game.Session.Entities.Data {
	public class FloorData {
		/// <summary>
		/// Null until a wallpaper is chosen.
		/// </summary>
		public string wallpaperid = null;
	}
}
