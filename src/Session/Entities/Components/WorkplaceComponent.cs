using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Keeps the worker roster at the configured count, changing it by at most one worker per
    /// throttled tick.
    /// </summary>
    public class WorkplaceComponent : ThrottledComponent
    {
        public WorkplaceConfig config { get { return _baseConfig as WorkplaceConfig; } }
        public WorkplaceData data   { get { return _entity.data.workplace; } }
        
		public override void OnAfterEntityAdded(bool loaded)
		{
			base.OnAfterEntityAdded(loaded);
            // Set after the base setup, so checks run at most once per second.
            _minUpdateDeltaSeconds = 1.0f;
        }

		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			base.OnBeforeEntityRemoved(shutdown);
            // On shutdown the flag passed to FireWorker is false.
            FireAllWorkers(shutdown);
        }

		protected override void UpdateThrottled(float dt)
		{
			if (!entity.enabled)
			{
				return;
			}

			// Workers are not hired while the entity still needs building.
			if (entity.components.placement.NeedsToBeBuilt())
			{
				return;
			}

			uint wanted = config.GetWorkerCount();
			// Surplus workers are only fired when autodespawn is on, newest first.
			if (data.workers.Count > wanted && config.autodespawn)
			{
				var worker = data.workers[data.workers.Count - 1];
				data.workers.RemoveAt(data.workers.Count - 1);
				Game.ctx.sim.peeps.FireWorker(worker, true);
			}

			// Hiring is one per tick, so a workplace fills up gradually.
			if (data.workers.Count < wanted)
			{
				SpawnOneWorker();
			}
		}

		public void SpawnOneWorker()
		{
			// The index is the worker's slot, equal to the current roster size.
			int index = data.workers.Count;
			var peepEntity = Game.ctx.sim.peeps.SpawnWorker(this.entity, index);
			var workerData = Game.ctx.sim.peeps.MakeWorkerData(peepEntity, this.entity);
			data.workers.Add(workerData);
		}

		public void FireAllWorkers(bool shutdown)
		{
			foreach (var worker in data.workers)
			{
				Game.ctx.sim.peeps.FireWorker(worker, !shutdown);
			}
			// The list is cleared after the loop rather than during it, so the loop never changes
			// the collection it is walking.
			data.workers.Clear();
		}

		/// <summary>
		/// Uses the fractional hour, so the interval test sees minutes as well.
		/// </summary>
		public bool IsDuringBusinessHoursNow()
		{
			float t = Game.ctx.clock.currentHourOfDayF;
			return config.workhours.InsideInterval(t);
		}

    }

}
