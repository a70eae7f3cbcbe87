using System.Collections.Generic;
using UnityEngine;
using Game.Entities;
using Game.Services;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;
using MideTra.Util;

namespace Game.Session.Board {
	/// <summary>
	/// Tracks which people are on each floor, counts them by kind and by support task, and drops
	/// floating people back down when a floor is removed.
	/// </summary>
	public class PeepTracker : SubManager<BoardManager>, ISaveLoadObserver {
		private class FloorInfo : HashSet<Entity> { }

		private class PeepTypeComparer : IEqualityComparer<PeepType> {
			public bool Equals(PeepType x, PeepType y) { return x == y; }
			public int GetHashCode(PeepType obj) { return (int)obj; }
		}

		private int _lastPeepCount;
		private Dictionary<int, FloorInfo> _floors;
		private Dictionary<PeepType, HashSet<int>> _peepTypes;
		private Dictionary<SupportTaskType, int> _supportPeeps;
		private bool _supportPeepsStale;
		private BoardManager _manager;

		public Listeners<int> OnPeepCountChange;

		//----------------------------------------------------------------------

		public PeepTracker() { }

		public void Initialize(BoardManager manager) {
			_manager = manager;

			_floors = new Dictionary<int, FloorInfo>();
			_peepTypes = new Dictionary<PeepType, HashSet<int>>(new PeepTypeComparer());
			// Support counts are rebuilt lazily, only when one is asked for after a person was
			// added or removed.
			_supportPeeps = new Dictionary<SupportTaskType, int>(new SupportTaskTypeEqualityComparer());
			_manager.grid.ForEachFloor(floor => _floors.Add(floor, new FloorInfo()));

			OnPeepCountChange = new Listeners<int>();

			ctx.clock.onClockTick.Add(OnTimeChange);
			ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
		}

		public void Release() {
			ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
			ctx.clock.onClockTick.Remove(OnTimeChange);

			OnPeepCountChange = null;

			_manager.grid.ForEachFloor(floor => _floors.Remove(floor));
			DictionaryUtil.Clear(_peepTypes);
			_supportPeeps = null;
			_peepTypes = null;
			_floors = null;
			_manager = null;
		}

		//----------------------------------------------------------------------

		private void OnAfterEntityDestroyed(GameEvent gev) {
			// An eid of 0 with a position marks a removed floor cell rather than a removed entity.
			if (gev.eid == 0 && gev.pos != null) {
				ProcessFloorRemoval(gev.pos.Value);
			}
		}

		//----------------------------------------------------------------------

		public void MovePeep(Entity e, GridPosF? posbefore, GridPosF? posafter) {
			// The floor is the rounded y, so 2.4 counts as floor 2 and 2.6 as floor 3. A null
			// position maps to floor 0 but is never used for lookup.
			int flybefore = posbefore == null ? 0 : Mathf.RoundToInt(posbefore.Value.y);
			int flyafter = posafter == null ? 0 : Mathf.RoundToInt(posafter.Value.y);

			// Moves within one floor change neither the floor sets nor the counts.
			if (posbefore != null && posafter != null && flybefore == flyafter) { return; }

			// Update which floor we're on.
			if (posbefore != null) { _floors[flybefore].Remove(e); }
			if (posafter != null) { _floors[flyafter].Add(e); }

			// Track peep.
			bool added = posbefore == null && posafter != null;
			bool removed = posbefore != null && posafter == null;
			if (added || removed) {
				// Type counts change only when a person enters or leaves the board, not on floor
				// changes.
				TrackPeep(e.id, e.components.peep.FindPeepType(), added, removed);
			}
		}

		public Entity FindPeepUnderCursor(GridPosF gridpos, WorldPos worldpos) {
			// Only people within two cell widths of the cursor are tested against their sprite;
			// the nearest hit wins.
			float thresh = Grid.CELLSIZE.x * 2;
			int flr = Mathf.RoundToInt(gridpos.y);
			var infos = _floors[flr];
			Entity best = null;
			float bestd = float.PositiveInfinity;
			foreach (Entity e in infos) {
				WorldPos pos = e.data.placement.worldpos;
				float d = pos.DistanceTo(worldpos);
				if (d > thresh) { continue; }
				if (e.components.sprite.IsPointInsideAnimation(worldpos) && d < bestd) {
					bestd = d;
					best = e;
				}
			}
			return best;
		}

		//----------------------------------------------------------------------

		private void OnTimeChange(float before, float now) {
			// changes every 'second' period in clock, like hourly
			int current = GetCountTotal();
			if (current != _lastPeepCount) {
				_lastPeepCount = current;
				OnPeepCountChange.Invoke(current);
			}
		}

		private void TrackPeep(int id, PeepType type, bool added, bool removed) {
			// Peeps of a not yet computed type take part in floor tracking but are never counted.
			if (added && type != PeepType.NotYetComputed) { _peepTypes.Add(type, id); }
			if (removed && type != PeepType.NotYetComputed) { _peepTypes.Remove(type, id); }
			_supportPeepsStale = _supportPeepsStale || added || removed;
		}

		public int GetCountByType(PeepType type) {
			HashSet<int> set = _peepTypes.FindOrNull(type);
			return set == null ? 0 : set.Count;
		}

		public int GetCountTotal() {
			var enr = _peepTypes.GetEnumerator();
			int count = 0;
			while (enr.MoveNext()) { count += enr.Current.Value.Count; }
			return count;
		}

		public int GetCountLocals() {
			return GetCountTotal() - GetCountNonLocals();
		}

		public int GetCountNonLocals() {
			// Locals are the total minus visitors and both kinds of hotel guest.
			return GetCountByType(PeepType.Visitor) + GetCountHotelGuestsOnly();
		}

		public int GetCountHotelGuestsOnly() {
			return GetCountByType(PeepType.HotelGuestBusiness) + GetCountByType(PeepType.HotelGuestTourist);
		}

		public int GetSupportPeepCounts(SupportTaskType tasktype) {
			if (_supportPeepsStale) {
				_supportPeepsStale = false;
				UpdateSupportPeepCounts();
			}
			int count = 0;
			return !_supportPeeps.TryGetValue(tasktype, out count) ? 0 : count;
		}

		private void UpdateSupportPeepCounts() {
			_supportPeeps.Clear();
			HashSet<Entity> peeps = ctx.entityman.GetCachedPeepEntitiesUnsafe();
			// Each person adds one to the count of every task type it lists, so a single person
			// can count toward several roles.
			foreach (Entity peep in peeps) {
				var list = peep.config.peep.tasktypes;
				if (list == null) { continue; }
				for (int i = 0, ct = list.Count; i < ct; i++) {
					_supportPeeps.Increment(list[i]);
				}
			}
		}

		//----------------------------------------------------------------------

		private static Queue<Entity> s_flrtmp = new Queue<Entity>();

		private void ProcessFloorRemoval(GridPos pos) {
			// Check to see if any entities are affected when the last grid cell was removed on the current floor.
			s_flrtmp.Clear();
			FloorInfo floor = _floors.FindOrNull(pos.y);
			// Nobody is dropped when floor 0 or an untracked floor changes.
			if (floor == null || pos.y == 0) { return; }

			foreach (Entity floater in floor) {
				if (!floater.components.peep.IsFloating()) {
					continue;
				}
				// Floaters are gathered into a queue first, since resetting them to the ground can
				// change this floor's set while it is being iterated.
				s_flrtmp.Enqueue(floater);
			}

			while (s_flrtmp.Count > 0) {
				Entity floater = s_flrtmp.Dequeue();
				floater.components.peep.ResetFloaterToTheGround();
			}
		}

		//----------------------------------------------------------------------

		public void OnBeforeSave() { }

		public void OnAfterLoad() {
			Grid grid = ctx.board.grid;
			foreach (Entity e in ctx.entityman.GetAllEntities()) {
				if (e.components.peep != null) {
					var gridpos = e.data.placement.gridpos;
					// After a load every person is re-registered as newly arrived, and its world y
					// is snapped to its grid floor.
					MovePeep(e, null, (GridPosF) gridpos);
					var pos = e.data.placement.worldpos;
					pos.y = grid.GridPosToWorldPos(gridpos).y;
					e.components.placement.MoveWorld(pos);
				}
			}
		}
	}
}
