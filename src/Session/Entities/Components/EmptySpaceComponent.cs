using System.Collections.Generic;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Session.Assets;
using Game.Services;
using Game.UI.Popups;
using Game.Util;

namespace Game.Session.Entities.Components {

	/// <summary>
	/// Marks a vacant unit with a move-in notification once it is placed, then keeps ticking at a
	/// slow rate.
	/// </summary>
	public class EmptySpaceComponent : ThrottledComponent {
		/// <summary>
		/// Types missing from this map give NotifType.None.
		/// </summary>
		private static Dictionary<EmptySpaceType, NotifType> NOTIFS = new Dictionary<EmptySpaceType, NotifType>(new EmptySpaceComparer()) {
			{EmptySpaceType.Office, NotifType.MoveInOffice},
			{EmptySpaceType.Restaurant, NotifType.MoveInRestaurant},
			{EmptySpaceType.Retail, NotifType.MoveInRetail},
			{EmptySpaceType.Residential, NotifType.MoveInApartment},
			{EmptySpaceType.HotelRoom, NotifType.MoveInHotelRoom},
		};

		public EmptySpaceComponent() {}

		private bool _addedNotif;

		public EmptySpaceConfig config { get { return _baseConfig as EmptySpaceConfig; } }

		//
		// setup
		//

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			// show the layout
			// seems gross, but right thing to do is properly move this to the right unit and then show the right notif that way (don't make sim rules based on presentation anyway)
			_entity.components.sprite.ActivateLayout(LayoutType.Movein);
			// Polls every 0.1s until placement is inserted, then drops to once per second in
			// UpdateThrottled.
			_minUpdateDeltaSeconds = 0.100f;
		}

		//
		// updates
		//

		protected override void UpdateThrottled(float dt) {
			// _addedNotif makes this run once per component, so the notification is never added
			// twice.
			if (!_addedNotif && _entity.data.placement.inserted) {
				NotifType notif = DictionaryUtil.FindOrDefault(NOTIFS, config.type, NotifType.None);
				_entity.components.notif.Add(notif);
				_entity.components.sprite.DeactivateLayout(LayoutType.Movein);
				_minUpdateDeltaSeconds = 1f;
				_addedNotif = true;
			}
		}
	}
}
