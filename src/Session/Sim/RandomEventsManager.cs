/*
 * Random events, run only when the scenario has them turned on. Each event definition gets a daily
 * alarm at its start hour; when it rings, an event that is not already running and whose
 * requirements hold starts with a chance of its probability times the settings' base probability,
 * drawn from the session's "randomevents" stream. It then runs for its duration in hours and is
 * checked for its end every sim minute. Starting and ending each show the event's description in
 * the ticker and raise RandomEventChanged. Running events are saved with their end times.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Systems.Events;
using Game.UI.Session.HUD;
using MideTra.Math;

namespace Game.Session.Sim
{
	public class RandomEventRecord
	{
		public string id;
		/// <summary>
		/// Elapsed sim seconds at which the event ends.
		/// </summary>
		public float endtime;
	}

	public class RandomEventsData
	{
		public List<RandomEventRecord> active = new List<RandomEventRecord>();
	}

	public class RandomEventsManager : SubManager<SimManager>, ISaveLoadProvider
	{
		private RandomEventsData _data;
		private List<AlarmId> _alarms;

		private RandomEventSettings settings { get { return Game.serv.globals.settings.randomevents; } }

		public void Initialize(SimManager manager)
		{
			_data = new RandomEventsData();
			_alarms = new List<AlarmId>();
			if (!Game.ctx.scenario.randomevents || settings.items == null)
				return;

			foreach (var def in settings.items)
			{
				var eventdef = def;
				_alarms.Add(Game.ctx.clock.ScheduleDailyAlarm(eventdef.starttime, () => TryStart(eventdef)));
			}
		}

		public void Release()
		{
			for (int i = 0; i < _alarms.Count; i++)
			{
				var alarm = _alarms[i];
				Game.ctx.clock.UnscheduleDailyAlarm(ref alarm);
			}
			_alarms.Clear();
		}

		public bool IsAnyActive { get { return _data.active.Count > 0; } }

		public bool IsActive(string id)
		{
			return _data.active.Exists(rec => rec.id == id);
		}

		private IRandom GetRng()
		{
			return Game.ctx.sim.player.GetRng("randomevents");
		}

		private void TryStart(RandomEventDefinition def)
		{
			if (IsActive(def.id) || (def.reqs != null && !def.reqs.AllSatisfied()))
				return;

			float chance = def.probability * (settings.baseprobability == null ? 1f : settings.baseprobability.Evaluate());
			if (GetRng().GenerateFloat() >= chance)
				return;

			float end = Game.ctx.clock.elapsedSimSeconds + def.durationhours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			_data.active.Add(new RandomEventRecord { id = def.id, endtime = end });
			Announce(def.startdescription);
		}

		public void DoMinuteUpdate()
		{
			float now = Game.ctx.clock.elapsedSimSeconds;
			for (int i = _data.active.Count - 1; i >= 0; i--)
			{
				var rec = _data.active[i];
				if (now < rec.endtime)
					continue;

				_data.active.RemoveAt(i);
				var def = settings.items == null ? null : settings.items.Find(item => item.id == rec.id);
				Announce(def == null ? null : def.enddescription);
			}
		}

		private void Announce(string lockey)
		{
			if (lockey != null)
				Game.ctx.hud.tickers.Add(new TickerEntryText(Loc.Get(lockey), 60f));
			Game.ctx.events.Send(GameEventType.RandomEventChanged);
		}

		public Hashtable Save()
		{
			var result = new Hashtable();
			result.Add("data", Game.serv.serializer.Serialize(_data, false));
			return result;
		}

		public void Load(Hashtable saved)
		{
			saved.DeserializeSingleKey<RandomEventsData>("data", d => _data = d);
		}
	}
}
