using System;
using MideTra.Math;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Music;
using MideTra.Util;
using Game.Util;
using UnityEngine;

namespace Game.Session.Sim
{
	/// <summary>
	/// Game clock manager that advances sim time each frame, raises hour and day events, and fires
	/// daily alarms by hour of day. Saved state is only the elapsed seconds in _data; pausers,
	/// alarms and listeners are rebuilt at runtime.
	/// </summary>
	public class GameClock : BaseManager, ISaveLoadProvider
	{
		// Game clock conversions so that:
		// 		1 calendar hour = 60 calendar minutes
		//		1 calendar day = 1440 calendar minutes

		public static readonly float SIM_SECONDS_PER_CALENDAR_DAY    = 1440.0f;
		/// <summary>
		/// With 1440 sim seconds per day, one calendar hour is 60 sim seconds and one calendar
		/// minute is 1 sim second.
		/// </summary>
		public static readonly float SIM_SECONDS_PER_CALENDAR_HOUR   = SIM_SECONDS_PER_CALENDAR_DAY / 24.0f;
		public static readonly float SIM_SECONDS_PER_CALENDAR_MINUTE = SIM_SECONDS_PER_CALENDAR_HOUR / 60.0f;

		/// <summary>
		/// Shared pauser token for player-driven pause, so UI pause and unpause never touch pauses
		/// held by other systems.
		/// </summary>
		public static readonly object UI_PAUSE_SENTINEL              = new object();

		private GameClockState _data;

		/// <summary>
		/// Pause is reference-counted by owner: the clock runs only when this list is empty. Each
		/// owner appears at most once.
		/// </summary>
		private List<object> _pausers;

		private struct DailyAlarm
		{
			public float hour;
			public Action callback;
			public AlarmId id;

			public override string ToString() {
				return "DailyAlarm { hour: " + hour + ", id: " + id + " }";
			}
		}
		
		private List<DailyAlarm> _dailyAlarms;
		/// <summary>
		/// Index of the next alarm to fire in the hour-sorted _dailyAlarms; alarms before it have
		/// already fired today.
		/// </summary>
		private int _currentDailyAlarm;
		/// <summary>
		/// Set when alarms are added or removed; the next AlarmUpdate re-sorts the list and
		/// re-seats _currentDailyAlarm.
		/// </summary>
		private bool _dirtyFlag;

		public GameClock()
		{
		}

		// speed multiplier applies time scaling to the sim clock (e.g. 2x speed will run the sim twice as fast as real time)
		public float speedMultiplier { get; private set; }

		// the simulation time-delta (or real time difference, scaled by speedMultiplier)
		public float deltaTimeSim { get; private set; }

		// the real-world time-delta (as returned by Unity)
		public static float deltaTimeReal 		{ get { return Time.deltaTime; } }

		// the total elapsed simulation time (in calendar seconds)
		public float elapsedSimSeconds          { get { return _data.seconds; } }

		// the (rough) count of days that have passed
		public float elapsedCalDays             { get { return _data.seconds / SIM_SECONDS_PER_CALENDAR_DAY; } }
		// the (rough) count of hours that have passed
		public float elapsedCalHours            { get { return _data.seconds / SIM_SECONDS_PER_CALENDAR_HOUR; } }
		// the (rough) count of minutes that have passed
		public float elapsedCalMinutes			{ get { return _data.seconds / SIM_SECONDS_PER_CALENDAR_MINUTE; } }

		// the integer number of total days that have passed
		public int currentDayNumber 			{ get { return (int) Math.Floor(elapsedCalDays); } }
		// the integer hour of the day (e.g. 15 would be 3PM) 
		public int currentHourOfDay             { get { return (int) Math.Floor(elapsedCalHours.Modulus(24.0f)); } }
		/// <summary>
		/// Modulus rather than % keeps the result non-negative if elapsed time were negative.
		/// </summary>
		public int currentMinuteOfHour			{ get { return (int) Math.Floor(elapsedCalMinutes.Modulus(60.0f)); } }

		// float of the hour of the day, including time inside the hour (can be like 14.5 for 2:30PM or 18.25 for 6:15PM)
		public float currentHourOfDayF 			{ get { return elapsedCalHours % 24.0f; } }

		// Raised whenever the clock's time changes (e.g. called with (old, new))
		public Listeners<float, float> 	onClockTick 	{ get; private set; }
		// Raised whenever clock moves to new day (e.g. from 5/23/1999 to 5/24/1999)
		public Listeners 				onDayChange 	{ get; private set; }
		// Raised whenever clock moves to new hour (e.g. from 3:15PM to 4:16PM)
		public Listeners				onHourChange	{ get; private set; }

		// Raised whenever UpdateTime() is executed (even when the clock is stopped)
		public Listeners				onRealTick		{ get; private set; }

		// Raised whenever pause state changes
		public Listeners<bool>			onPaused		{ get; private set; }

		public override List<Type> GetManagerDependencies()
		{
			return new List<Type>();
		}

		public override void Initialize(SessionContext ctx) {
			base.Initialize(ctx);

			_pausers = new List<object>();
			_dailyAlarms = new List<DailyAlarm>();
			_currentDailyAlarm = 0;
			_dirtyFlag = false;

			this.onClockTick = new Listeners<float, float>();
			this.onDayChange = new Listeners();
			this.onHourChange = new Listeners();

			this.onRealTick = new Listeners();

			this.onPaused = new Listeners<bool>();

			speedMultiplier = 1.0f;

			// Starts the clock partway into day 0, e.g. a starting hour of 8 gives 480 sim
			// seconds.
			_data.seconds = Game.serv.globals.settings.economy.startingHour * SIM_SECONDS_PER_CALENDAR_HOUR;
		}

		public override void Release() {
			this.onPaused.Clear();
			this.onDayChange.Clear();
			this.onClockTick.Clear();
			this.onRealTick.Clear();

			this.onPaused = null;
			// onHourChange is nulled here without being cleared first.
			this.onDayChange = this.onHourChange = null;
			this.onClockTick = null;
			this.onRealTick = null;

			this._pausers.Clear();
			this._dailyAlarms.Clear();
			_currentDailyAlarm = 0;

			base.Release();
		}

		public override void Update()
		{
			// Fires before the pause check so real-time listeners keep running while the sim is
			// paused.
			this.onRealTick.Invoke();

			if (this.paused)
			{
				this.deltaTimeSim = 0.0f;
				return;
			}

			this.deltaTimeSim = Time.deltaTime * this.speedMultiplier;

			float oldTime = _data.seconds;
			_data.seconds += deltaTimeSim;
			this.onClockTick.Invoke(oldTime, _data.seconds);


			// A long frame at high speed can cross several boundaries at once, so each crossing
			// raises its own event rather than one per frame.
			int hourTicks = MathUtil.CountIntervals(oldTime, _data.seconds, SIM_SECONDS_PER_CALENDAR_HOUR);
			for (int i = 0; i < hourTicks; i++)
				this.onHourChange.Invoke();

			int dayTicks = MathUtil.CountIntervals(oldTime, _data.seconds, SIM_SECONDS_PER_CALENDAR_DAY);
			for (int i = 0; i < dayTicks; i++)
				this.onDayChange.Invoke();

			// Alarms run after the hour and day events, so alarm callbacks see listeners already
			// updated for the new hour or day.
			AlarmUpdate(dayTicks > 0);
		}

		// Pausing

		// public so that sim manager can handle subscriptions to onPaused
		public bool IsPausedBy(object pauser)
		{
			return _pausers.Contains(pauser);
		}

		public void Pause(object pauser)
		{
			bool wasPaused = this.paused;

			if (!_pausers.Contains(pauser))
				_pausers.Add(pauser);

			// Fires only on the transition from running to paused; extra pausers don't re-raise
			// the event.
			if (!wasPaused && this.paused)
				onPaused.Invoke(true);
		}
		
		public bool Unpause(object pauser)
		{
			bool wasPaused = this.paused;

			var result = _pausers.Remove(pauser);

			// Fires only when the last pauser is removed. Removing an owner that never paused
			// returns false and raises nothing.
			if (wasPaused && !this.paused)
				onPaused.Invoke(false);

			return result;
		}

		public bool paused
		{
			get { return _pausers.Count > 0; }
		}

		public bool isPausedByUI
		{
			get { return IsPausedBy(UI_PAUSE_SENTINEL); }
		}

		public void ToggleSpeedPaused()
		{
			ToggleSpeedPaused(false);
		}

		public void ToggleSpeedPaused(bool resetSpeed)
		{
			if (resetSpeed)
			{
				this.speedMultiplier = 1.0f;
			}
			
			if (IsPausedBy(UI_PAUSE_SENTINEL))
			{
				Unpause(UI_PAUSE_SENTINEL);
				Game.serv.audio.PlayUISFX(this.speedMultiplier > 1.0f ? UIEffectType.SpeedHigh : UIEffectType.SpeedNormal);
			}
			else
			{
				Pause(UI_PAUSE_SENTINEL);
				Game.serv.audio.PlayUISFX(UIEffectType.SpeedPause);
			}

		}

		public bool IsSpeedFasterThanNormal
		{
			get { return this.speedMultiplier > 1.0f; }
		}

		public void SetSpeedNormal()
		{
			// Reads pause state before unpausing so the sound reflects whether this call resumed
			// play.
			bool origPaused = Game.ctx.clock.paused;
			this.speedMultiplier = 1.0f;
			this.Unpause(UI_PAUSE_SENTINEL);
			Game.serv.audio.PlayUISFX(origPaused ? UIEffectType.SpeedNormal : UIEffectType.SpeedLow);
		}

		public void SetSpeedFast()
		{
			Game.ctx.clock.speedMultiplier = 10.0f;
			Game.ctx.clock.Unpause(UI_PAUSE_SENTINEL);
			Game.serv.audio.PlayUISFX(UIEffectType.SpeedHigh);
		}

		public void SetSpeedDebug()
		{
			Game.ctx.clock.speedMultiplier = 80.0f;
			Game.ctx.clock.Unpause(UI_PAUSE_SENTINEL);
			Game.serv.audio.PlayUISFX(UIEffectType.SpeedHigh);
		}

		// util functions / debugging

		// Did calendar second change during this frame? (offset is inverse offset, e.g. 3 to get value from 3 seconds ago)
		public bool DidSimSecondChangeOnLastFrame(float offset)
		{
			int first = (int) (this.elapsedSimSeconds - offset);
			// Truncation here works because one sim second is one calendar minute, so this
			// actually checks whole-minute boundaries in sim seconds.
			int prev = (int) (this.elapsedSimSeconds - offset - this.deltaTimeSim);

			return !(first == prev);
		}

		// Did calendar minute change during this frame? (offset is inverse offset, e.g. 2 to get value from 2 minutes ago)
		public bool DidMinuteChangeOnLastFrame(float offset = 0)
		{
			float now   = this.elapsedSimSeconds - offset * GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
			float prev  = now - this.deltaTimeSim;

			int first = (int) Math.Floor(now / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE);
			int second = (int) Math.Floor(prev / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE);
			
			return !(first == second);
		}

		// Did calendar hour change during this frame? (offset is inverse offset, e.g. 2 to get value from 2 hours ago)
		public bool DidHourChangeOnLastFrame(float offset = 0)
		{
			float now = this.elapsedSimSeconds - offset * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			float prev = now - this.deltaTimeSim;

			int first = (int) Math.Floor(now / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR);
			int second = (int) Math.Floor(prev / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR);

			return !(first == second);
		}
		
		// Did calendar day change during this frame?
		public bool DidDayChangeOnLastFrame()
		{
			float now   = this.elapsedSimSeconds;
			float prev  = now - this.deltaTimeSim;
			
			int first = (int) Math.Floor(now / GameClock.SIM_SECONDS_PER_CALENDAR_DAY);
			int second = (int) Math.Floor(prev / GameClock.SIM_SECONDS_PER_CALENDAR_DAY);
			
			return !(first == second);
		}

		// Did calendar hour change during this frame, and end on a specific hour? (e.g. 12{midnight} to 8{AM})
		public bool DidLastFrameCrossHourOfDay(float hourOfDay)
		{
			float diff = this.deltaTimeSim / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

			float h0 = this.elapsedCalHours % 24.0f;
			float h1 = (this.elapsedCalHours - diff) % 24.0f;
			
			// A zero delta (paused) never counts as crossing, even when the current hour equals
			// hourOfDay.
			return (this.deltaTimeSim != 0.0f && hourOfDay.InsideDailyInterval(h1, h0));
		}

		#region Hourly alarm interface

		public static float FindHourOfDayF(float simseconds)
		{
			float simhours = simseconds / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			return simhours.Modulus(24.0f);
		}

		public static float FindMinuteOfHourF(float simseconds)
		{
			float simminutes = simseconds / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
			return simminutes.Modulus(60f);
		}

		public AlarmId ScheduleDailyAlarm(float hour, Action callback)
		{
			AlarmId id = AlarmId.Generate();
			_dailyAlarms.Add(new DailyAlarm { hour = hour, callback = callback, id = id });
			_dirtyFlag = true;
			return id;
		}

		public AlarmId ScheduleHourlyAlarm(float hourOffset, Action callback)
		{
			// Covers 24 slots starting at hourOffset, e.g. 0.5 gives 0.5, 1.5 up to 23.5.
			return ScheduleHourlyAlarmRange(hourOffset, 23.000f + hourOffset, callback);
		}

		public AlarmId ScheduleHourlyAlarmRange(float from, float to, Action callback)
		{
			return ScheduleAlarmRepeatingRange(from, to, 1.0f, callback);
		}

		public AlarmId ScheduleAlarmRepeating(float period, float hourOffset, Action callback)
		{
			return ScheduleAlarmRepeatingRange(hourOffset, 23.999f, period, callback);
		}

		// FROM / TO inclusive
		public AlarmId ScheduleAlarmRepeatingRange(float from, float to, float period, Action callback)
		{
			AlarmId id = AlarmId.Generate();
			var range = new DailyInterval { from = from, to = to };
			// Ranges that cross midnight keep adding slots from 24 on while still inside the
			// interval; otherwise slots stop at the end hour, give or take float drift, or before hour
			// 24. All slots share one id, so a single unschedule removes every repetition.
			for (var hour = from; range.crossesMidnight ? (hour < 24f || range.InsideInterval(hour)) : (hour < 24f && hour <= to + 0.001f); hour += period) {
				_dailyAlarms.Add(new DailyAlarm { hour = hour, callback = callback, id = id });
			}
			_dirtyFlag = true;

			return id;
		}

		// a bit jenky, sadly
		public AlarmId ScheduleAlarmRepeatingRangeWithRandomOffset(float from, float to, float period, IRandom rng, Action callback)
		{
			AlarmId id = AlarmId.Generate();
			var range = new DailyInterval { from = from, to = to };
			for (var hour0 = from; range.crossesMidnight ? (hour0 < 24f || range.InsideInterval(hour0)) : (hour0 < 24f && hour0 <= to + 0.001f); hour0 += period) {
				// Each slot is jittered independently within its own period, so one alarm can land
				// up to one period later than its base hour.
				float randDt = rng.GenerateFloat() * period;
				float hour = hour0 + randDt;
				_dailyAlarms.Add(new DailyAlarm { hour = hour, callback = callback, id = id });
			}
			_dirtyFlag = true;

			return id;
		}

		public void UnscheduleDailyAlarm(ref AlarmId id)
		{
			for (int i = 0; i < _dailyAlarms.Count; i++)
			{
				if (_dailyAlarms[i].id == id)
				{
					// Swap-removal breaks the sort order, so the dirty flag below forces a
					// re-sort; i-- re-checks the element swapped into slot i.
					_dailyAlarms.SwapRemoveAt(i);
					i--;
				}
			}
			_currentDailyAlarm = Math.Min(_currentDailyAlarm, _dailyAlarms.Count); // just to be safe
			
			_dirtyFlag = true;
			// Clears the caller's handle so a repeated unschedule matches nothing.
			id = AlarmId.nullAlarm;
		}

		private void AlarmUpdate(bool crossedMidnight)
		{
			#region clean up
			if (_dirtyFlag)
			{
				_dirtyFlag = false;

				// clean up alarms
				_dailyAlarms.Sort((DailyAlarm lhs, DailyAlarm rhs) => {
					return lhs.hour.CompareTo(rhs.hour);
				});

				// After re-sorting, step the cursor back over alarms later than now and forward
				// over those earlier, so it points at the first alarm still due today.
				while (_dailyAlarms.Count > 0 && _currentDailyAlarm > 0 && _dailyAlarms[_currentDailyAlarm - 1].hour > this.currentHourOfDayF)
					_currentDailyAlarm--;

				while (_currentDailyAlarm < _dailyAlarms.Count && _dailyAlarms[_currentDailyAlarm].hour < this.currentHourOfDayF)
					_currentDailyAlarm++;
			}
			#endregion
			
			// handle midnight crossing first
			if (crossedMidnight)
			{
				while (_currentDailyAlarm < _dailyAlarms.Count)
				{
					var dailyAlarm = _dailyAlarms[_currentDailyAlarm];
					dailyAlarm.callback.Invoke();
					_currentDailyAlarm++;
					
				}
				_currentDailyAlarm = 0;
			}
			
			// normal case - also handles midnight crossing
			// this has been changed so that the clock will advance quickly to the current time (pruning intermediate alarms)
			// rather than advancing step by step like I did to backfill (which was too slow)
			while (_dailyAlarms.Count > 0 && _currentDailyAlarm < _dailyAlarms.Count && _dailyAlarms[_currentDailyAlarm].hour < this.currentHourOfDayF)
			{
				var dailyAlarm = _dailyAlarms[_currentDailyAlarm];
				dailyAlarm.callback.Invoke();
				_currentDailyAlarm++;
				
			}
		}
	
		#endregion

		#region Serializer<GameClock>

		public Hashtable Save()
		{
			var txnlog = Game.serv.serializer.Serialize(_data, false) as Hashtable;
			return txnlog;
		}
		
		public void Load(Hashtable data)
		{
			var deserialized = Game.serv.serializer.Deserialize(data, typeof(GameClockState));
			
			// An unrecognized payload leaves the current state, including the starting hour,
			// untouched.
			if (deserialized is GameClockState)
				_data = (GameClockState) deserialized;
		}

		#endregion
	}

	#region Alarm ID

	// an identifier for a given alarm, so it can be modified or deleted later on
	public struct AlarmId : IEquatable<AlarmId>
	{
		/// <summary>
		/// Zero is reserved for nullAlarm; Generate pre-increments, so generated ids start at 1.
		/// </summary>
		private int id;
		public bool isNull { get { return id == 0; } }

		public override bool Equals(object obj)
		{
			return (obj is AlarmId) && Equals((AlarmId) obj);
		}

		public bool Equals(AlarmId rhs)
		{
			return id == rhs.id;
		}

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		public override string ToString()
		{
			return "AlarmId { id: " + id + " }";
		}

		public static AlarmId Generate()
		{
			// Counter is static and not saved, so ids are only unique within one run.
			_id_generator++;
			return new AlarmId { id = _id_generator };
		}

		public static readonly AlarmId nullAlarm = new AlarmId{ id = 0 }; 
		private static int _id_generator = 0;

		public static bool operator==(AlarmId lhs, AlarmId rhs)
		{
			return lhs.id == rhs.id;
		}

		public static bool operator!=(AlarmId lhs, AlarmId rhs)
		{
			return lhs.id != rhs.id;
		}
	}

	#endregion
}
