/*
 * The tower's prestige, kept as the sum of five parts. Population and units are recomputed every
 * hour: the local population picks a step of the settings' population mapping, and every unit with
 * a prestige component adds its current prestige. Grants and hotel goal rewards add up as they
 * come; move-out penalties subtract and then shrink back toward zero by the settings' penalty decay
 * each day. The watermark is the highest total reached, so what it unlocks stays unlocked. Every
 * change raises OnPrestigeUpdated.
 */
using System.Collections;
using Game.Services;
using Game.Services.Settings;
using Game.Util;
using MideTra.Util;

namespace Game.Session.Sim
{
	public class PrestigeData
	{
		public float frompopulation;
		public float fromunits;
		public float fromgrants;
		public float frompenalties;
		public float fromhotels;
		public float watermark;
	}

	public class PrestigeManager : SubManager<SimManager>, ISaveLoadProvider
	{
		public PrestigeData data { get; private set; }
		public Listeners OnPrestigeUpdated;

		private PrestigeSettings settings { get { return Game.serv.globals.settings.prestige; } }

		public void Initialize(SimManager manager)
		{
			data = new PrestigeData();
			OnPrestigeUpdated = new Listeners();
		}

		public void Release()
		{
			OnPrestigeUpdated.Clear();
		}

		public float GetPrestigeCurrent()
		{
			return data.frompopulation + data.fromunits + data.fromgrants + data.frompenalties + data.fromhotels;
		}

		public float GetPrestigeWatermark()
		{
			return data.watermark;
		}

		/// <summary>
		/// The population step the tower is on: i1 is its prestige and i2 the population where the
		/// next step starts. Below the first step the prestige is 0; on the last step i2 is that
		/// step's own start.
		/// </summary>
		public Tuple<float, int> GetCurrentPrestigeBucket()
		{
			var steps = settings.populationcontrib;
			int population = Game.ctx.board.peeppos.GetCountLocals();
			float value = 0f;
			int i = 0;
			for (; steps != null && i < steps.keys.Count && steps.keys[i] <= population; i++)
				value = steps.values[i];
			int next = (steps == null || steps.keys.Count == 0) ? 0 : (int)steps.keys[System.Math.Min(i, steps.keys.Count - 1)];
			return Tuple<float, int>.Make(value, next);
		}

		public void ApplyPrestigeGrant(float amount)
		{
			data.fromgrants += amount;
			OnChanged();
		}

		/// <summary>
		/// The penalty is a positive amount taken off the prestige.
		/// </summary>
		public void ApplyPrestigePenalty(float penalty)
		{
			data.frompenalties -= penalty;
			OnChanged();
		}

		public void ApplyPrestigeHotelChange(int amount)
		{
			data.fromhotels += amount;
			OnChanged();
		}

		public void DoHourlyUpdate()
		{
			data.frompopulation = GetCurrentPrestigeBucket().i1;

			float units = 0f;
			foreach (var e in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
			{
				if (e.components.prestige != null)
					units += e.components.prestige.FindCurrentPrestige();
			}
			data.fromunits = units;
			OnChanged();
		}

		public void DoDailyUpdate()
		{
			data.frompenalties = System.Math.Min(0f, data.frompenalties + settings.penaltydecay);
			OnChanged();
		}

		private void OnChanged()
		{
			data.watermark = System.Math.Max(data.watermark, GetPrestigeCurrent());
			OnPrestigeUpdated.Invoke();
		}

		public Hashtable Save()
		{
			var result = new Hashtable();
			result.Add("data", Game.serv.serializer.Serialize(data, false));
			return result;
		}

		public void Load(Hashtable saved)
		{
			saved.DeserializeSingleKey<PrestigeData>("data", d => data = d);
		}
	}
}
