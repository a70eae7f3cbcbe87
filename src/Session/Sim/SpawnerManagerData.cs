using System.Collections.Generic;

namespace Game.Session.Sim
{
	/// <summary>
	/// Saved state of the spawner manager: the default spawner (0 for none), every spawner entity
	/// id, and the spawn history of today and yesterday.
	/// </summary>
	public class SpawnerManagerData
	{
		public int defaultid;
		public List<int> spawners = new List<int>();
		public SpawningHistory history = new SpawningHistory();
	}

	/// <summary>
	/// Spawn attempts per target entity, one list for today and one for yesterday.
	/// </summary>
	public class SpawningHistory
	{
		public List<SpawningHistoryEntry> today = new List<SpawningHistoryEntry>();
		public List<SpawningHistoryEntry> yesterday = new List<SpawningHistoryEntry>();

		public void SwapAndReset()
		{
			yesterday = today;
			today = new List<SpawningHistoryEntry>();
		}

		/// <summary>
		/// Counts one spawned or failed visitor for the target, keeping one entry per target.
		/// </summary>
		public void Add(int targetid, bool succeeded)
		{
			var entry = today.Find(e => e.t == targetid);
			if (entry == null)
			{
				entry = new SpawningHistoryEntry { t = targetid };
				today.Add(entry);
			}
			if (succeeded) entry.s++;
			else entry.f++;
		}
	}

	/// <summary>
	/// t is the target entity id, s the visitors spawned for it and f the ones that failed.
	/// </summary>
	public class SpawningHistoryEntry
	{
		public int t;
		public int s;
		public int f;

		public int succ => s;
	}
}
