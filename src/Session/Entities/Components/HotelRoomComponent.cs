using Game.Session.Assets;
using Game.Session.Entities.Config;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.UI.Popups;

namespace Game.Session.Entities.Components {

	public class HotelRoomComponent : BaseComponent {
		public HotelRoomComponent() {}

		/// <summary>
		/// -1 means no check-in pending; any value of 0 or more is an hour still to trigger.
		/// </summary>
		private float _checkinHour = -1;
		
		public HotelRoomConfig config { get { return _baseConfig as HotelRoomConfig; } }
		
		public HotelRoomDef roomdef { get; private set; }
		
		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			roomdef = Game.serv.globals.settings.hotels.FindRoomDefByTemplate(_entity.config.template);
			// Registered here and removed on entity removal, so the room recomputes its check-in
			// time after reservations load.
			Game.ctx.sim.hotel.OnReservationLoadingFinished.Add(OnReservationChanged);
			_entity.components.layoutswitcher.ForceRefresh(_entity.data.layoutswitcher.currenttype);
		}
		
		public override void OnBeforeEntityRemoved(bool shutdown) {
			Game.ctx.sim.hotel.OnReservationLoadingFinished.Remove(OnReservationChanged);
			_checkinHour = -1;
			roomdef = null;
			base.OnBeforeEntityRemoved(shutdown);
		}
		
		/// <summary>
		/// Fires once when the clock passes the check-in hour, then clears, so it does not repeat.
		/// </summary>
		public void Update() {
			if (_checkinHour >= 0) {
				float currentHour = Game.ctx.clock.currentHourOfDayF;
				if (currentHour > _checkinHour) {
					_checkinHour = -1;
					Game.ctx.sim.hotel.ProcessCheckInTime(_entity);
				}
			}
		}
		
		internal void OnReservationChanged() {
			_checkinHour = -1;
			var entry = Game.ctx.sim.hotel.data.FindEntryForRoom(_entity);
			if (entry == null || !entry.hasReservation)
				return;

			HotelGuestDef guestdef = entry.FindGuestDef();
			if (guestdef == null)
				return;

			// The check-in hour comes from a hash of the entity id salted with the guest's hour.
			// It is stable across save and load for the same room and guest.
			_checkinHour = _entity.components.ident.ConvertIdToHashFloat(guestdef.checkinhour);
		}

		/// <summary>
		/// For hotel rooms the Closed layout stands for dirty.
		/// </summary>
		internal bool isDirty { get { return _entity.data.layoutswitcher.currenttype == LayoutType.Closed; } }

		internal void SetDirty(bool setdirty) {
			if (setdirty && !isDirty) _entity.components.layoutswitcher.ReplaceAndPersist(LayoutType.Closed);
			if (!setdirty && isDirty) _entity.components.layoutswitcher.ReplaceAndPersist(LayoutType.Open);
		}

		/// <summary>
		/// Without a performer tied to this room, removal proceeds straight away. Otherwise the
		/// performer is cancelled only after the player confirms.
		/// </summary>
		public void InterceptRemove(System.Action OkCallback) {
			PerformerRecord rec = Game.ctx.sim.eventspaces.FindRecordForPerformerHotelRoom(_entity);
			// no performer record, we can simply let the player delete the entity
			if (rec == null) {
				OkCallback();
				return;
			}
			// performer record, give the warning of its deletion
			OkCancelPopup.Show(Loc.Get("ui.info.specialhotelrooms.performer", "name", rec.name), () => {
				Game.ctx.sim.eventspaces.CancelPerformer(rec);
				OkCallback();
			});
		}
	}
}
