namespace Game.Session.Sim
{
	/// <summary>
	/// Visitors spawned and failed over one day.
	/// </summary>
	public struct SpawningHistoryStats
	{
		public int spawned;
		public int failed;

		public static SpawningHistoryStats Add(SpawningHistoryStats a, SpawningHistoryStats b)
		{
			return new SpawningHistoryStats { spawned = a.spawned + b.spawned, failed = a.failed + b.failed };
		}
	}
}
