using System.Collections.Generic;
using Game.Components;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services;
using Game.UI.Popups;
using Game.Session.Entities.Data;
using Game.Util;

namespace Game.Session.Entities.Components {
	public class EventSpaceComponent : BaseComponent {
		public EventSpaceComponent() {}

		public EventSpaceConfig config { get { return _baseConfig as EventSpaceConfig; } }

		public enum State {
			Construction,
			Ready,
			Active,
			Dirty,
		}

		/// <summary>
		/// Layout type is the stored state. Closed means Active and Broken means Dirty, and Open or
		/// any unmapped layout reads as Ready.
		/// </summary>
		public State GetCurrentState() {
			switch (_entity.data.layoutswitcher.currenttype) {
			case LayoutType.Construction: return State.Construction;
			case LayoutType.Closed: return State.Active;
			case LayoutType.Broken: return State.Dirty;
			case LayoutType.Open: // fall
			default: return State.Ready;
			}
		}

		/// <summary>
		/// Persists the layout through the switcher first, so UpdateCrowdVisuals reads the new
		/// state.
		/// </summary>
		public void SetCurrentState(State state) {
			_entity.components.layoutswitcher.ReplaceAndPersist(GetLayoutType(state));
			UpdateCrowdVisuals();
		}

		private LayoutType GetLayoutType(State state) {
			switch (state) {
			case State.Construction: return LayoutType.Construction;
			case State.Active: return LayoutType.Closed;
			case State.Dirty: return LayoutType.Broken;
			default: return LayoutType.Open;
			}
		}

		public void ForceRefresh() {
			LayoutType layout = _entity.data.layoutswitcher.currenttype;
			_entity.components.layoutswitcher.ForceRefresh(layout);
		}

		/// <summary>
		/// Does nothing when no performer record exists. Otherwise it credits one ticket, counts
		/// the attendee, and grows the crowd.
		/// </summary>
		public void PayToAttend(Entity peep) {
			PerformerRecord rec = Game.ctx.sim.eventspaces.FindRecordForEventSpace(_entity);
			if (rec == null)
				return;

			Money rev = rec.GetPeepTicketRev();
			Game.ctx.sim.player.DoAdd(rev, Reason.EventRevenues, peep);
			rec.attendeespaid++;
			UpdateCrowdVisuals();
		}

		/// <summary>
		/// Shared static scratch list, cleared before and after use; not reentrant.
		/// </summary>
		private static List<LayoutSubsprite> tmp_pieces = new List<LayoutSubsprite>(16);

		/// <summary>
		/// Crowd pieces change only in Active or Ready. With no record, zero expected attendees or
		/// no crowd root, the ratio stays 0 and all crowd pieces hide.
		/// </summary>
		private void UpdateCrowdVisuals() {
			State state = GetCurrentState();
			if (state != State.Active && state != State.Ready)
				return;

			PerformerRecord rec = Game.ctx.sim.eventspaces.FindRecordForEventSpace(_entity);
			float ratio = 0;
			if (rec != null && rec.eventattendees > 0) {
				if (config.crowdimageroot != null) {
					ratio = MathUtil.Clamp((float)rec.attendeespaid / rec.eventattendees, 0, 1);
				}
			}
			SetVisiblePieces(ratio);
		}

		private void SetVisiblePieces(float ratio) {
			List<LayoutSubsprite> allpieces = _entity.components.sprite.GetLayoutPiecesUnsafe();
			tmp_pieces.Clear();
			foreach(LayoutSubsprite piece in allpieces) {
				string imagename = piece.state.anim.img;
				if (config.crowdimageroot != null && imagename.StartsWith(config.crowdimageroot)) {
					tmp_pieces.Add(piece);
				}
			}

			// Rounds up, so any paid attendee shows at least one piece. With 8 pieces and 3 of 10
			// paid, ceil(2.4) gives 3 visible.
			int pcount = (int)System.Math.Ceiling(MathUtil.Interpolate(ratio, 0, tmp_pieces.Count));
			for (int i = 0; i < tmp_pieces.Count; i++) {
				tmp_pieces[i].gameObject.SetActive(i < pcount);
			}
			tmp_pieces.Clear();
		}

		/// <summary>
		/// The booked or free warning is chosen before the popup. OkCallback runs only when the
		/// player confirms, after any performer is cancelled.
		/// </summary>
		public void InterceptRemove(System.Action OkCallback) {
			PerformerRecord rec = Game.ctx.sim.eventspaces.FindRecordForEventSpace(_entity);
			string rest = (rec == null || !rec.isBooked) ? "ui.info.specialevents.free" : "ui.info.specialevents.booked";

			OkCancelPopup.Show(Loc.Get(rest), () => {
				if (rec != null)
					Game.ctx.sim.eventspaces.CancelPerformer(rec);
				OkCallback();
			});
		}
	}
}
