using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components {

	/// <summary>
	/// Holds only config, with no behavior of its own.
	/// </summary>
	public class NavigationComponent : BaseComponent {

		public NavigationComponent() {}

		public NavigationConfig config { get { return _baseConfig as NavigationConfig; } }
	}
}
