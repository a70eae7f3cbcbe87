using System.Collections.Generic;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Util;

namespace Game.Session.Entities.Data
{
	/// <summary>
	/// Per-unit tenant state: move-in time, rent, grime, satisfaction, service requests, utilities
	/// and trash deliveries.
	/// </summary>
	public class UnitData
	{
		public UnitInstanceData instance;
		public float moveintimestamp;
		public Money rent;
		public float grime;
		public float rentmod = 1f;
		public PController satvalue;
		public List<float> satreasons;
		public List<ServiceRequestData> servicereqs;
		public List<UtilityValuePair> utilities;
		public List<TrashTransferResult> trashdelivery;

		public UnitData()
	{
		satvalue = new PController(-1f, 1f, 0.5f, 0.3f);
		satreasons = new List<float>();
		servicereqs = new List<ServiceRequestData>();
		utilities = new List<UtilityValuePair>();
		trashdelivery = new List<TrashTransferResult>();
	}

	/// <summary>
	/// Keeps satreasons at least 33 entries long and zeroes the first 33; a longer list keeps its
	/// extra entries untouched.
	/// </summary>
	public void ClearSatReasons()
	{
		int capacity = 33;
		if (satreasons.Count < capacity)
		{
			satreasons = ListUtil.MakeFilled(capacity, 0f);
		}
		for (int i = 0; i < capacity; i++)
		{
			satreasons[i] = 0f;
		}
	}

	public float GetUnitAgeInDays()
	{
		// Sim seconds since move-in divided by seconds per calendar day, so half a day after
		// move-in this returns 0.5.
		return (Game.ctx.clock.elapsedSimSeconds - moveintimestamp) / GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
	}

	public bool isGrimeEnoughToRenovate =>
		grime >= UnitConfig.GRIME_REPAIR_THRESHOLD;
	}
}
