using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;
using Game.Systems.Values;
using MideTra.Math;

namespace Game.Session.Entities.Config {
	public struct DailyInterval {
        public float from;
        public float to;
		/// <summary>
		/// Counts as uninitialized only when both ends are zero, so a real 0 to 0 interval is
		/// indistinguishable from an unset one.
		/// </summary>
		public bool initialized {get {return from != default(DailyInterval).from || to != default(DailyInterval).to;}}
		public bool crossesMidnight {get {
			return from > to;
		}}

		public DailyInterval Add(float delta) {
			return new DailyInterval {
				from = (from + delta) % 24,
				to = (to + delta) % 24
			};
		}

		public DailyInterval Add(float startdelta,float enddelta) {
			return new DailyInterval {
				from = (from + startdelta) % 24,
				to = (to + enddelta) % 24
			};
		}

		public DailyInterval CloneWithWobble(MideTra.Math.IRandom rng,float delta) {
			float wobble = rng.Generate(-delta,delta);
			return new DailyInterval {
				from = from + wobble,
				to = to + wobble
			};
		}

		public bool InsideInterval(float time) {
			return Util.MathUtil.InsideDailyInterval(time,from,to);
		}

		public static DailyInterval FromStartAndDuration(float start,float duration) {
			return new DailyInterval {
				from = start % 24,
				to = (start+duration) % 24
			};
		}

        public float Duration()
        {
            float duration = from;
            // An end before the start means the interval crosses midnight, e.g. 22 to 6 lasts 8
            // hours.
            float end = (to >= from) ? to : to + 24;
            return end - duration;
        }

        public float InterpolateTime(float p)
        {
            // p in 0..1 maps from start to end, then wraps into 0..24.
            float since = Util.MathUtil.Interpolate(p, from, from + Duration());
            return Util.MathUtil.Modulus(since, 24);
        }
    }
	public class WorkplaceConfig:BaseConfig {

		public override Type GetComponentType()
		{
			return typeof(WorkplaceComponent);
		}
		public uint workers;

        public GameStateModifierConfig extraworkers;
        public List<string> workertemplates;
        public bool autodespawn = true;
        public DailyInterval workhours;

        public  uint GetWorkerCount()
        {
            uint total = workers;
            if (extraworkers != null)
            {
                // Extra workers are floored and cast to uint, so a negative value would not
                // subtract.
                uint extra = (uint)Math.Floor(extraworkers.Evaluate());
                total += extra;
            }
            return total;
        }
    }
}
