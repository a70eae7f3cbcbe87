using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using System.Collections.Generic;
using MideTra.Utils;
using Game.Services;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Runs a waiting line and a seating area with timeouts for customers, records daily revenue
    /// and visit counts, and flags the unit when a support service it provides is overloaded.
    /// </summary>
    public class ServiceComponent : BaseComponent
    {
        public ServiceComponent() { }

        public ServiceConfig config { get { return _baseConfig as ServiceConfig; } }

		/// <summary>
		/// Queue entries are pooled; every entry is returned to the pool by the finish callbacks.
		/// </summary>
		private ObjectPool<QEntry> _pool;
        private QWithTimeout _sitting;
        private QWithTimeout _waiting;
        private List<SupportTaskType> _mytasks;
        private float _taskCheckOffset;

		public override void OnAfterEntityAdded (bool loaded)
        {
			base.OnAfterEntityAdded (loaded);
			_pool = new ObjectPool<QEntry> ();
			_pool.Initialize ();
            _sitting = new QWithTimeout (OnFinishedSitting);
			_waiting = new QWithTimeout (OnFinishedWaiting);
            var provided = Game.ctx.sim.support.FindAllProvidedSupportTasksUnsafe(_entity.config);
            _mytasks = provided == null ? null : new List<SupportTaskType>(provided);
            // Offsets the hourly overload check by an id-derived hash so units do not all check on
            // the same frame.
            _taskCheckOffset = entity.components.ident.ConvertIdToHashFloat (777);
        }

		public override void OnBeforeEntityRemoved (bool shutdown)
        {
            _mytasks = null;
			// Abort invalidates every entry and flushes it at once, so callbacks fire with
			// timedout false during removal.
			_waiting.Abort ();
			_sitting.Abort ();
			_pool.Release ();
			base.OnBeforeEntityRemoved (shutdown);
		}

        private void Update ()
        {
			_waiting.Update ();
			_sitting.Update ();
			// Moves at most one waiter per frame into a free seat; its callback gets false,
			// meaning it was not timed out.
			if (_sitting.Count < config.seatcapacity && _waiting.Count > 0) {
				_waiting.RemoveNext (false);
			}

			if(_mytasks != null && Game.ctx.clock.DidHourChangeOnLastFrame(_taskCheckOffset))
            {
                DoUpdateServiceOverload();
            }
		}

		public bool AddToWaiting (Entity peep, float timeoutSimSeconds, System.Action<bool> callback)
        {
            // Returns false when the line is full; the callback is then never called.
            if (_waiting.Count >= config.linecapacity) {
                return false;
            }
			float end = Game.ctx.clock.elapsedSimSeconds + timeoutSimSeconds;
			var e = _pool.Allocate ();
			e.SetTo (peep.id, end, callback);
            _waiting.Enqueue (e);
            return true;
        }

		public void AddToSitting (Entity peep, System.Action<bool> callback)
        {
            // servicehours is in calendar hours, converted to sim seconds, for example 2 hours
            // becomes 2 * SIM_SECONDS_PER_CALENDAR_HOUR.
            float hours = config.servicehours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
            float end = Game.ctx.clock.elapsedSimSeconds + hours;
			var e = _pool.Allocate ();
			e.SetTo (peep.id, end, callback);
			_sitting.Enqueue (e);
        }

		private void OnFinishedWaiting (QEntry entry, bool timedout)
        {
			entry.callback (timedout);
			_pool.Free (entry);
        }

		private void OnFinishedSitting (QEntry entry, bool timedout)
        {
			entry.callback (timedout);
			_pool.Free (entry);
        }

        public void RotateIncomeLogs ()
        {
            _entity.data.service.LogRotate ();
        }

		public Money GetYesterdaysRevenuesBeforeRent ()
		{
			return _entity.data.service.yesterday.revs;
		}

		public float CalculateProfitabilityFraction()
		{
			var revenues = (float)_entity.data.service.yesterday.revs;
			var rentprice = (float)_entity.components.unit.GetRentContractualActuallyPaid ();
			// With no rent paid the result is 0 and cannot divide by zero. Otherwise the ratio is
			// (revs - rent) / rent, clamped to -1..1; revs 150 and rent 100 give 0.5.
			if (rentprice <= 0) {
				return 0f;
			}
			return MathUtil.Clamp ((revenues - rentprice) / rentprice, -1f, 1f);
		}

		public Money PayForVisit(Entity peep)
        {
			if (config.servicerevs == null) {
				return 0;
			}
			// Uses the visiting peep's rng, so the amount depends on that peep's random state.
			var cost = config.servicerevs.Generate (peep.data.ident.rng, _entity);
            _entity.data.service.today.revs += cost;
            _entity.data.service.today.customers++;
            return cost;
        }

        public void UpdateRegulars (int favdelta)
        {
            var s = entity.data.service;
			s.today.favoritedby += favdelta;
            if(s.today.favoritedby < 0)
            {
				s.today.favoritedby = 0;
                Logger.Error("Number of peeps favoriting " + entity.GetUniqueName() + " went negative - resetting!");
            }
            if(entity.components.unit != null)
            {
                entity.components.unit.UpdateSatisfaction(false);
            }
            else
            {
                Logger.Error("Service missing unit component: " + entity.GetUniqueName());
            }
        }

		/// <summary>
		/// Units two days old or younger, or not yet built, are never flagged.
		/// </summary>
		public static bool IsServiceOverloaded (Entity e, SupportTaskType type)
        {
			return type != SupportTaskType.None &&
				   e.data.unit.GetUnitAgeInDays() > 2.0f &&
				   !e.components.placement.NeedsToBeBuilt() &&
				   Game.ctx.sim.support.IsServiceNeededAndTimedOut(type, true, false, 3);
		}

        public void DoUpdateServiceOverload()
        {
            if (_mytasks == null || _mytasks.Count == 0 || _entity.components.notif == null)
            {
                return;
            }

            if (Game.serv.globals.settings.cheats.ignoreallrequirements)
            {
                return;
            }

            bool anyIsOverloaded = false;
            // Checks every task; the notice is toggled on if any one is overloaded, and off
            // otherwise.
            for (int i = 0, is_ = _mytasks.Count; i < is_; i++)
            {
                var t = _mytasks[i];
                var isOverloaded = IsServiceOverloaded(_entity, t);
                anyIsOverloaded = anyIsOverloaded || isOverloaded;
            }
            _entity.components.notif.Toggle(NotifType.ServiceOverloaded, anyIsOverloaded);
        }

		private delegate void QCallback (QEntry entry, bool timedout);

		/// <summary>
		/// An eid of 0 marks an entry as invalid, so entity ids are expected to be non-zero.
		/// </summary>
		private class QEntry : IObjectPoolElement
        {
            public int eid;
            public float endseconds;
			public System.Action<bool> callback;

			public void Invalidate ()
            {
                eid = 0;
            }

            public bool IsInvalidated { get { return eid == 0; } }

			public QEntry () {}

			public void SetTo (int eid, float end, System.Action<bool> callback)
			{
				this.eid = eid;
				endseconds = end;
				this.callback = callback;
			}

			public void Reset ()
			{
				SetTo (0, 0, null);
			}
		}

		/// <summary>
		/// Entries are only examined at the front, so an entry that expires behind one that has not
		/// yet expired waits until the front entry leaves.
		/// </summary>
		private class QWithTimeout : Queue<QEntry>
        {
            private QCallback _callback;

            public QWithTimeout (QCallback callback)
            {
                _callback = callback;
            }

            public void Abort ()
            {
                foreach (var entry in this) {
                    entry.Invalidate();
                }
                Update ();
            }

            public void Update ()
            {
				float seconds = Game.ctx.clock.elapsedSimSeconds;
				while (Count > 0) {
					var entry = Peek ();
					// Invalidated entries are removed with timedout false; only valid entries past
					// their end time count as timed out.
					bool timedout = !entry.IsInvalidated && entry.endseconds < seconds;
					if (entry.IsInvalidated || timedout) {
						RemoveNext (timedout);
					} else {
						return;
					}
				}
			}

			public void RemoveNext (bool timedout)
            {
				var entry = Dequeue ();
				_callback (entry, timedout);
            }
		}
    }
}
