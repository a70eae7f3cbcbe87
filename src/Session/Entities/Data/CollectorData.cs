using Game.Session.Entities.Config;
using Game.Session.Entities.Components;
using Game.Session.Board;
namespace Game.Session.Entities.Data {
	public class CollectorData {
		/// <summary>
		/// Starts at zero.
		/// </summary>
		public int stored = 0;
	}
}
