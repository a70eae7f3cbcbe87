using System;
using System.Collections.Generic;
using Game.Session.Sim;
using MideTra.Utils;
namespace Game.Session.Entities.Data {
	public struct DailyRevenues {
		public Money revs;
		public int customers;
		public int favoritedby;
		public int buzz;
		/// <summary>
		/// favoritedby is kept across the daily reset.
		/// </summary>
		public static void DailyReset(ref DailyRevenues data) {
			data.revs = (Money)0;
			data.customers = 0;
			data.buzz = 0;
		}
	}
	public class ServiceData {
		public DailyRevenues today;
		public DailyRevenues yesterday;
		public DailyRevenues daybefore;

		/// <summary>
		/// Shifts one day back; the old day-before values are dropped.
		/// </summary>
		public void LogRotate() {
			daybefore = yesterday;
			yesterday = today;
			DailyRevenues.DailyReset(ref today);
		}
	}


	/// <summary>
	/// Holds queued visitor requests and the ids of visitors currently out.
	/// </summary>
	[Serializable]
	public class SpawnerData {
		public List<VisitorSpawnRequest> pendingrequests = new List<VisitorSpawnRequest>();
		public List<int> currentVisitors = new List<int>();
		public float spawndelay;
		public bool isspawning;
	}
}
