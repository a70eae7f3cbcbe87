using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Services;
using Game.Session;
using Game.Util;
using MideTra.Utils;

namespace Game.Systems.Events {

	/// <summary>
	/// Events sent with Send are queued and delivered on the next Update, before a save, or on
	/// release; SendImmediate delivers synchronously. Every event returns to the pool right after
	/// delivery.
	/// </summary>
	public class EventBus : BaseManager, ISaveLoadObserver {

		private MideTra.Utils.ObjectPool<GameEvent> _pool;

		private Queue<GameEvent> _queue;

		private Dictionary<GameEventType, HashSet<Action<GameEvent>>> _listeners;

		public EventBus() : base() { }

		public override List<Type> GetManagerDependencies() {
			return new List<Type>();
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);
			_pool = new MideTra.Utils.ObjectPool<GameEvent>();
			_pool.Initialize();
			_queue = new Queue<GameEvent>();
			_listeners = new Dictionary<GameEventType, HashSet<Action<GameEvent>>>();
			// A listener set is created for every enum value up front, so GetListener returns null
			// only for values outside the enum.
			foreach (GameEventType type in Enum.GetValues(typeof(GameEventType))) {
				_listeners[type] = new HashSet<Action<GameEvent>>();
			}
		}

		public override void Release() {
			// Listeners are cleared before the final flush, so queued events are only returned to
			// the pool and reach no handler during teardown.
			foreach (HashSet<Action<GameEvent>> listeners in _listeners.Values) {
				listeners.Clear();
			}
			DispatchAll();
			_pool.Release();
			_listeners.Clear();

			_listeners = null;
			_queue = null;
			_pool = null;
			base.Release();
		}

		public override void Update() {
			base.Update();
			DispatchAll();
		}

		private void DispatchAll() {
			// Handlers may call Send while the queue drains; those events are dequeued in this
			// same loop, so a handler that always re-sends keeps this loop from ending.
			while (_queue.Count > 0) {
				DispatchAndFree(_queue.Dequeue());
			}
		}

		private void DispatchAndFree(GameEvent gev) {
			HashSet<Action<GameEvent>> listener = GetListener(gev.type);
			if (listener != null) {
				// The set must not be changed while it is enumerated; a handler that adds or
				// removes a listener for the same type would make the foreach throw.
				foreach (Action<GameEvent> l in listener) {
					l(gev);
				}
			} else {
				Logger.Error("Invalid game event type: " + gev.type);
			}
			// The event goes back to the pool after every handler runs, so handlers must not keep
			// the GameEvent reference beyond the call.
			_pool.Free(gev);
		}

		private HashSet<Action<GameEvent>> GetListener(GameEventType type) {
			return _listeners.FindOrNull(type);
		}

		public bool AddListener(GameEventType type, Action<GameEvent> listener) {
			var list = GetListener(type);
			// Returns false for an unknown type or when the same delegate is already registered;
			// HashSet ignores duplicates.
			return list != null && list.Add(listener);
		}

		public bool RemoveListener(GameEventType type, Action<GameEvent> listener) {
			var list = GetListener(type);
			return list != null && list.Remove(listener);
		}

		public void RemoveAllListeners(GameEventType type) {
			var list = GetListener(type);
			if (list != null) {
				list.Clear();
			}
		}

		public void Send(GameEventType type, int eid = 0, GridPos? pos = null, string ctx = null) {
			GameEvent gev = _pool.Allocate();
			gev.Set(type, eid, pos, ctx);
			_queue.Enqueue(gev);
		}

		public void SendImmediate(GameEventType type, int eid=0, GridPos? pos=null, string ctx=null) {
			GameEvent gev = _pool.Allocate();
			gev.Set(type, eid, pos, ctx);
			DispatchAndFree(gev);
		}

        /// <summary>
        /// Flushes pending events so their effects are applied before state is written, instead of
        /// being lost from the unsaved queue.
        /// </summary>
        public void OnBeforeSave() {
			DispatchAll();
        }

        public void OnAfterLoad() { }

    }
}
