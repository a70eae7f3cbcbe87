using System;
using System.Linq;
using Game.Components;
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Components {
	/// <summary>
	/// Shows claimed loading bays on the sprite. The provider and consumer updates both store their
	/// value and then redraw.
	/// </summary>
	public class DockComponent : BaseComponent {

		public DockComponent() {}

		public DockConfig config { get { return _baseConfig as DockConfig; } }

		public int providerBaysClaimed { get; private set; }

		public bool consumerHasBayAssigned { get; private set; }

		//
		// setup
		//

		public int providerBaysTotal { get { return config.amount; } }

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
		}

		//
		// updates
		//

		public void OnConsumerUpdate(bool successful) {
			consumerHasBayAssigned = successful;
			UpdateDockVisualState();
		}

		public void OnProviderUpdate(int claimed) {
			providerBaysClaimed = claimed;
			UpdateDockVisualState();
		}

		/// <summary>
		/// Lights the first providerBaysClaimed matching pieces in layout order and hides the rest,
		/// so 2 claimed of 4 pieces shows pieces 0 and 1. With no imageroots configured nothing is
		/// touched.
		/// </summary>
		private void UpdateDockVisualState() {
			if (config.imageroots == null)
				return;

			int layoutloop = 0;
			_entity.components.sprite.ForEachLayoutPiece((LayoutSubsprite sub) => {
				string imagename = sub.state.anim.img;
				// compare piece from sprite animation to our config. from a designer perspective, this kinda sucks, because you also need to update
				//  the game asset to match the config... but from an engine perspective it's awesome
				bool inlist = config.imageroots.Any((string root) => { return imagename.StartsWith(root); });
				if (inlist) {
					// go through the pieces in sequence order and light up in order until we hit that number
					sub.gameObject.SetActive(layoutloop < providerBaysClaimed);
					layoutloop++;
				}
			});
		}
	}
}
