using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components {

	/// <summary>
	/// Holds only config, with no behavior of its own.
	/// </summary>
	public class HeatmapComponent : BaseComponent {

		public HeatmapComponent() {}

		public HeatmapConfig config { get { return _baseConfig as HeatmapConfig; } }
	}
}
