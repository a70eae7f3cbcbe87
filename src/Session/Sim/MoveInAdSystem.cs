namespace Game.Session.Sim
{
	public class MoveInsEntryStatus
	{
		public enum AdType
		{
			NotAdvertising,
			AdStarted,
			AdFinished
		}

		public System.Collections.Generic.List<Entities.Data.UnitInstanceData> candidates = new System.Collections.Generic.List<Entities.Data.UnitInstanceData>();

		public AdType status;
		public float adtime; // if AdStarted this is the clock time when the ad finishes

		public MoveInsEntryStatus()
		{
		}

		public void StartAdvertising(float waithours)
		{
			var waitsec = waithours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			// adtime is an absolute sim-clock deadline, so the remaining time can be recomputed
			// from the clock at any moment. Example: waithours 2 at elapsed 1000 gives 1000 + 2 *
			// SIM_SECONDS_PER_CALENDAR_HOUR.
			adtime = Game.ctx.clock.elapsedSimSeconds + waitsec;
			status = AdType.AdStarted;
		}

		public bool IsNotAdvertising => status == AdType.NotAdvertising;
		public bool IsAdvertising => status == AdType.AdStarted;
		public bool IsFinishedAdvertising => status == AdType.AdFinished;


		public float AdvertisingSecondsLeft()
		{
			// Clamped at zero so an ad past its deadline reports no time left rather than a
			// negative value.
			return System.Math.Max(0f, adtime - Game.ctx.clock.elapsedSimSeconds);
		}
	}

	public class MoveInsManagerState {
		public System.Collections.Generic.Dictionary<string, MoveInsEntryStatus> entries
			= new System.Collections.Generic.Dictionary<string, MoveInsEntryStatus>();

		public MoveInOutStats stats = new MoveInOutStats();

		public MoveInsEntryStatus FindOrMake(string id)
		{
			var fi = Util.DictionaryUtil.FindOrNull(entries, id);
			// Creates and stores an entry on first lookup, so callers always receive a non-null
			// status for any id.
			if (fi == null) { fi = new MoveInsEntryStatus(); entries[id] = fi; }
			return fi;
		}
	}

}
