using System;
using System.Collections.Generic;
using Game.Session.Sim;
using Game.Session.Entities.Config;
using Game.Services;

namespace Game.Session.Entities.Data {

	public class PeepThoughtEqualityComparer : IEqualityComparer<PeepThought> {
		public bool Equals(PeepThought x, PeepThought y) {
			return x == y;
		}

		public int GetHashCode(PeepThought obj) {
			return obj.GetHashCode();
		}
	}

	public struct PeepLogEntry : IComparable<PeepLogEntry> {
		public PeepThought thought;
		public float timestamp;
		public float valence;

		public int CompareTo(PeepLogEntry other) {
			if (Math.Sign(valence) == Math.Sign(other.valence)) {
				// Same-sign entries sort newest first; equal timestamps never return 0.
				if (timestamp > other.timestamp) return -1; // negative zero is our only allowed race condition
				return 1;
			}
			// Neutral entries sort after all others; otherwise positive comes before negative.
			if (Math.Sign(valence) == 0) return 1; // 0 must be the least important
			if (Math.Sign(other.valence) == 0) return -1;
			return -Math.Sign(valence);
		}
	}

	/// <summary>
	/// A clamped proportional controller: each Update moves current toward goal by gain times the
	/// error, capped at maxvelocity and kept in min..max.
	/// </summary>
	public class PController {
		public float goal;
		public float current;
		public float previous;

		public float gain;
		public float maxvelocity;
		public float min;
		public float max;

		public PController() {
			goal = current = previous = 0;
			maxvelocity = float.MaxValue;
			gain = 1;
			min = 0;
			max = 1;
		}

		public PController(float min, float max, float gain, float maxvelocity) : this() {
			this.min = min;
			this.max = max;
			this.gain = gain;
			this.maxvelocity = maxvelocity;
		}

		public void SetGoalAndCurrent(float newgoal) {
			SetGoal(newgoal);
			// Jumps straight to the clamped goal, so velocity reads zero afterwards.
			this.previous = this.current = this.goal;
		}

		public void SetGoal(float newgoal) {
			goal = (newgoal > max) ? max : (newgoal < min ? min : newgoal);
		}

		public void Update() {
			// With gain 0.5, current 0 and goal 1, one step reaches 0.5 and the next 0.75.
			float v = (goal - current) * gain;
			v = (v > maxvelocity) ? maxvelocity : (v < -maxvelocity ? -maxvelocity : v);

			previous = current;
			current += v;
			current = (current > max) ? max : (current < min ? min : current);

		}

		public float velocity {get {
			return current - previous;
		}}
	}

	[System.Diagnostics.DebuggerDisplayAttribute("PeepFavs: {ToDebugString()}")]
	public class PeepFavorites {
		public Dictionary<string, int> ids = new Dictionary<string, int>();
		public int Get(string task) {
			int id;
			if (ids.TryGetValue(task, out id)) {
				return id;
			} else {
				return 0;
			}
		}
		public bool Set(string task, int newid) {
			bool replaced = ids.ContainsKey(task);
			// An id of zero means no favorite, so setting it removes the key; the return is true
			// only when something changed or was stored.
			if (newid == 0) {
				if (replaced) {
					ids.Remove(task);
					return true;
				}
				return false;
			}
			ids[task] = newid;
			return true;
		}
		public void Remove(string task) {
			Set(task, 0);
		}
		public void RemoveAll(List<string> tasks) {
			for (int i = 0, e = tasks.Count; i < e; i++) {
				this.Set(tasks[i], 0);
			}
		}
		public void CopyTasksInto(List<string> result) {
			result.AddRange(ids.Keys);
		}
		public void CopyTasksWithId(List<string> result, int id) {
			foreach (var pair in ids) {
				if (pair.Value == id) {
					result.Add(pair.Key);
				}
			}
		}
		internal string ToDebugString() {
			return string.Join(" ", System.Linq.Enumerable.ToArray(
				System.Linq.Enumerable.Select(ids, item => {
				return "" + item.Key + "=" + item.Value;
			})));
		}

	}

	public class PeepMemory {
		public List<PeepMemoryEntry> data = new List<PeepMemoryEntry>();

		public void AddMemory(float expiration, string proposition, bool value) {
			data.Add(new PeepMemoryEntry {
				exp = expiration,
				prop = proposition,
				value = value
			});
			// Sorted by descending expiration so the soonest expiring entry is last, which
			// ExpireMemory relies on.
			data.Sort(Comparer);
		}

		public bool HasMemory(string proposition, bool value) {
			for (int i = 0, e = data.Count; i < e; i++) {
				var entry = data[i];
				if (entry.prop == proposition && data[i].value == value) {
					return true;
				}
			}
			return false;
		}
		public void ExpireMemory(float now, Action<PeepMemoryEntry> expirecallback = null) {
			// Pops from the end while expired, stopping at the first entry still live; the
			// callback runs before removal.
			while (data.Count > 0) {
				var d = data.Count - 1;
				var exp = data[d].exp;
				if (now < exp) {
					break;
				}
				if (expirecallback != null) {
					expirecallback(data[d]);
				}
				data.RemoveAt(d);
			}
		}

		public static int Comparer(PeepMemoryEntry a, PeepMemoryEntry b) {
			if (a.exp < b.exp) {
				return 1;
			} else if (a.exp > b.exp) {
				return -1;
			} else {
				return 0;
			}
		}
	}

	public class PeepData {
		public string name;
		public int age;
		public Gender gender;
		public int workid = 0;
		public int homeid = 0;
		public int visitid = 0;
		public int spawnerid = 0;
		public PeepFavorites faves = new PeepFavorites();
		public PeepMemory memory = new PeepMemory();
		public byte[] palette = new byte[4];
		/// <summary>
		/// Happiness runs from -1 to 1 with gain 0.5 and a 0.5 step cap.
		/// </summary>
		public PController happiness = new PController(-1, 1, 0.5f, 0.5f);
		public float lastdec;
		public const int LOGSIZE = 5;
		public int hotelguestrate = 0;
		public int hotellastpaiddate = 0;
		public int hotelroomid = 0;
		public string hotelguestid = null;
		public static Gender MakeRandomGender(MideTra.Math.IRandom rng) {
			float gn = rng.GenerateFloat();
			return gn < 0.5 ? Gender.M : Gender.F;
		}

		public List<PeepLogEntry> log = new List<PeepLogEntry>(LOGSIZE);
        // The workstation assigned to the peep, or -1 if none.
        public int workstation = -1;
		public struct EventState {
			public int eventid;
			public bool atevent;
            public bool isAttending { get { return eventid != 0; } }
        }
        public EventState eventstate = new EventState();

		public bool HasWorkHere { get { return workid != 0; } }
		public bool HasHomeHere { get { return homeid != 0; } }
		public bool HasWorkstationAssigned { get { return workstation >= 0; } }
		public bool IsPrimaryHotelRoomGuest {get {return hotelguestrate != 0;}}

		public void SetNameEscaped(string newname) {
			this.name = newname.Replace("\"", "''");
		}

		public bool HasThought(PeepThought thought) {
			for (int i = 0, e = log.Count; i < e; i++) {
				if (log[i].thought == thought) {
					return true;
				}
			}
			return false;
		}

		public void AddThought(PeepThought thought, float valence) {
			// Keeps at most LOGSIZE entries by dropping the oldest.
			if (log.Count >= LOGSIZE) {
				int oldest = 0;
				for (int i = 1; i < log.Count; i++) if (log[i].timestamp < log[oldest].timestamp) oldest = i;
				log.RemoveAt(oldest);
			}
			log.Add(new PeepLogEntry{thought = thought, valence = valence, timestamp = Game.ctx.clock.elapsedSimSeconds});
			if (valence != 0) { // 0 is an observation, so it won't change mood

				var goal = happiness.goal + valence;

				// Mood moves only when the thought pushes it further from zero in its own
				// direction, and then it jumps at once without easing.
				if (goal < 0f && goal < happiness.goal || goal > 0f && goal > happiness.goal) {
					happiness.SetGoalAndCurrent(happiness.goal + valence);
				}
			}
		}

		static MideTra.Math.IRandom _randommock = new MideTra.Math.NonRandomMock();
		public static string GetLastThought(Entity peep) {
			// Seeded by peep id so the same peep always gets the same wording.
			_randommock.Init((uint)peep.id);
			// Sorts the log in place, so the stored order changes on every call.
			peep.data.peep.log.Sort();
			if (peep.data.peep.log.Count > 0) {
				return Loc.PeepThought(peep.data.peep.log[0].thought, _randommock);//always reproducible
			} else {
				return Loc.Get("peep.thought.noop", _randommock);//always reproducible
			}
		}
	}
}
