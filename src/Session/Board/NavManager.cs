using System.Collections.Generic;
using UnityEngine;
using Game.Entities;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Systems.Events;
using Game.Util;
using MideTra.Util;
using MideTra.Utils;
using System;

namespace Game.Session.Board {
	/// <summary>
	/// Keeps the walkable floor stretches and their connectors in step with floor and entity
	/// changes, and runs queued path searches a limited number per frame.
	/// </summary>
	public class NavManager : SubManager<BoardManager>, ISaveLoadObserver {
		private BoardManager _board;
		private RangeTracker _ranges;
		private ObjectPool<NavTask> _pool;
		private Queue<NavTask> _pending;

		internal ObjectPool<SearchLink> linkpool;

		//----------------------------------------------------------------------
		// Initialization

		public RangeTracker ranges { get { return _ranges; } }

		public void Initialize(BoardManager manager) {
			_board = manager;
			_ranges = manager.ranges;

			linkpool = new ObjectPool<SearchLink>();
			linkpool.Initialize();

			_pool = new ObjectPool<NavTask>();
			_pool.Initialize();
			_pending = new Queue<NavTask>();

			// Every floor change arrives here; the handlers below decide whether the cell joins or
			// leaves a walkable stretch.
			_board.grid.onFloorChanged.Add(OnFloorChanged);

			ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnAfterEntityCreated);
			ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
			ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnStartedWithoutLoading);
		}

		public void Release() {
			ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnAfterEntityCreated);
			ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
			ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnStartedWithoutLoading);

			_board.grid.onFloorChanged.Remove(OnFloorChanged);

			// Queued tasks are reset before the pools go away, so none of them runs or calls back
			// after release.
			foreach (NavTask task in _pending) { task.Reset(); }
			_pending.Clear();
			_pending = null;

			_pool.Release();
			_pool = null;

			linkpool.Release();
			linkpool = null;

			_ranges = null;
			_board = null;
		}

		private void OnStartedWithoutLoading(GameEvent gev) {
			var basement = _ranges.GetFloor(0);
			// The ground floor stretch reaches one cell past each map edge, so positions just
			// outside the map can still sit in a range.
			basement.AddRange(RangeType.Nav, 0, _board.grid.mapleft-1, _board.grid.mapright+1);
		}

		//----------------------------------------------------------------------
		// Main loop

		public void Update() {
			// At most 40 searches run per frame; any more stay queued for later frames, in request
			// order.
			RunNextPendingJobs(40);
		}

		/// <summary>
		/// The task goes back to the pool only after the caller's callback has returned, so the
		/// callback may still read it while it runs.
		/// </summary>
		public void AddSearch(GridPos source, GridPos target, int agentid, Action<NavResult> callback) {
			NavTask task = _pool.Allocate();
			task.Set(
				this, source, target, agentid,
				result => {
					callback(result);
					_pool.Free(task);
				});
			_pending.Enqueue(task);
		}

		public void RunNextPendingJobs(int max) {
			// The count is checked first, so an empty queue never uses up the budget.
			while (_pending.Count > 0 && max-- > 0) {
				NavTask task = _pending.Dequeue();
				task.Run();
			}
		}

		//----------------------------------------------------------------------
		// Handling external updates to the board

		private void OnFloorChanged(GridCell cell) {
			if (cell.hasFloor) {
				OnFloorAddedOrUpdated(cell);
			} else {
				OnFloorRemoved(cell);
			}
		}

		private void OnFloorAddedOrUpdated(GridCell cell) {
			if (cell.supporting) {
				_ranges.EnsureInARange(RangeType.Nav, cell.pos);
			}
		}

		private void OnFloorRemoved(GridCell cell) {
			// Floor 0 cells are never taken out of the nav stretch.
			if (!cell.hasFloor && cell.pos.y != 0) {
				Range range = _ranges.FindRangeThatContains(RangeType.Nav, cell.pos);
				if (range != null) {
					GridCell below = _board.grid.FindGridCellOrNull(cell.pos.Add(0, -1));
					var cellBelowExsitsAndHasFloor = below != null && below.hasFloor;
					var floatingRangetWidthIsOne = range.width == 1;
					var floatingRangeHasNodes = range.nodes.Count > 0;
					// A one-cell stretch that holds connector nodes and rests on floor is kept, so
					// the stairs or similar links attached to it survive.
					var shouldMakeFloaterRange = cellBelowExsitsAndHasFloor && floatingRangetWidthIsOne && floatingRangeHasNodes;

					if (!shouldMakeFloaterRange) {
						_ranges.RemoveFromARange(RangeType.Nav, cell.pos);
					}
				}
			}
		}

		private void UpdatePathBlocking(Entity entity, bool removeFromNav) {
			// Need to remove each of the components covered by the entity
			if (removeFromNav) {
				entity.components.placement.ForEachFootprintPosition(pos => {
					_ranges.RemoveFromARange(RangeType.Nav, pos);
				}, false);
			} else {
				entity.components.placement.ForEachFootprintPosition(pos => {
					_ranges.EnsureInARange(RangeType.Nav, pos);
				}, false);
			}
		}

		//----------------------------------------------------------------------
		// Handling changes in entity positions

		private void OnAfterEntityCreated(GameEvent gev) {
			Entity entity = ctx.entityman.Find(gev.eid);
			if (entity == null || entity.config.path == null) {
				return;
			}

			// Impassable objects only cut their footprint out of the nav stretches; they never add
			// connectors.
			if (entity.config.path.impassable) {
				UpdatePathBlocking(entity, true);
				return;
			}

			int eid = entity.id;

			GridPos origin = entity.components.path.FindPathOrigin();
			Range range = _ranges.FindRangeThatContains(RangeType.Nav, origin);
			if (range == null) {
				Logger.Error("Failed to add connector from a missing range, at " + origin);
				return;
			}

			entity.components.path.ForEachPathEndpoint(origin, (originpos, neighbor) => {
				Range other = _ranges.FindRangeThatContains(RangeType.Nav, neighbor);
				// A neighbour not yet in any stretch gets one first, so the connector always has a
				// range on both ends.
				if (other == null) {
					_ranges.EnsureInARange(RangeType.Nav, neighbor);
					other = _ranges.FindRangeThatContains(RangeType.Nav, neighbor);
				}

				RangeConnector existing = range.FindConnection(originpos, other);
				if (existing != null) { return; }

				range.MakeConnection(originpos, other, neighbor, eid);
			});
		}

		private void OnBeforeEntityDestroyed(GameEvent gev) {
			Entity entity = ctx.entityman.Find(gev.eid);
			if (entity == null || entity.config.path == null) {
				return;
			}

			if (entity.config.path.impassable) {
				UpdatePathBlocking(entity, false);
				return;
			}

			GridPos origin = entity.components.path.FindPathOrigin();
			Range range = _ranges.FindRangeThatContains(RangeType.Nav, origin);
			if (range == null) {
				Logger.Error("Failed to remove connection because missing range at " + origin);
				return;
			}

			RangeNode node = range.FindNodeAt(origin);
			if (node == null) { return; }

			// With several connectors on the node, only this entity's links are removed; with one
			// or none, the node and all its links go.
			if (node.connectors != null && node.connectors.Count > 1) {
				entity.components.path.ForEachPathEndpoint(origin, (originpos, neighbor) => {
					Range other = _ranges.FindRangeThatContains(RangeType.Nav, neighbor);
					RangeConnector existing = range.FindConnection(originpos, other);
					if (existing != null) {
						range.RemoveConnection(existing);
					}
				});
			} else {
				_ranges.GetFloor(range).RemoveNodeAndAllItsConnections(node);
			}
		}

		public void OnBeforeSave() {

		}

		public void OnAfterLoad() {

		}
	}
}
