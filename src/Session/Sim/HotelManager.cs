using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.AI.Actions;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Systems;
using Game.Systems.Events;
using Game.UI;
using Game.UI.Session;
using Game.Util;
using MideTra;
using MideTra.AI;
using MideTra.Math;
using MideTra.Util;
using MideTra.Utils;

namespace Game.Session.Sim
{
	public class HotelManager : SubManager<SimManager>, ISaveLoadObserver, ISaveLoadProvider
	{
		public static readonly FloatRange ROOM_MULTIPLIER_RANGE = new FloatRange{from=0, to=2};

		public HotelManagerData data = new HotelManagerData();

		public HotelSettings settings { get; private set; }

		private const string CHECK_IN_SCRIPT_NAME = "go-try-hotel-checkin";

		private const float RESERVATION_UPDATE_HOUR = 0.2f;
		private const int ROOM_ENTRIES_PER_FRAME = 5;

		private List<Entity> _frontdesks;
		private AlarmId _dailyResTimer;
		private int _lastResDay = -1;
		private bool _entriesPendingUpdate;

		private Dictionary<string, HotelReservationSummary> _summaries;

		public HotelGoalTracker goals;

		public Listeners OnRoomCountChanged;
		public Listeners OnRatingsChanged;
		public Listeners OnReservationsChanged;
		public Listeners OnReservationLoadingFinished;

		static List<ReservationEntry> tmp_pending = new List<ReservationEntry>(16);
		List<int> tmp_residents = new List<int>();

		public void Initialize(SimManager manager)
		{
			settings = Game.serv.globals.settings.hotels;

			_summaries = new Dictionary<string, HotelReservationSummary>();
			_frontdesks = new List<Entity>();
			goals = new HotelGoalTracker();
			goals.Initialize(this);
			OnRatingsChanged = new Listeners();
			OnReservationsChanged = new Listeners();
			OnReservationLoadingFinished = new Listeners();
			OnRoomCountChanged = new Listeners();

			Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityAdded);
			Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityRemoved);
			_dailyResTimer = Game.ctx.clock.ScheduleDailyAlarm(RESERVATION_UPDATE_HOUR, OnDailyReservationsCallback);
		}

		public void Release()
		{
			Game.ctx.clock.UnscheduleDailyAlarm(ref _dailyResTimer);

			Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityAdded);
			Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityRemoved);

			var peeps = Game.ctx.entityman.GetCachedPeepEntitiesUnsafe()
				.Where(e => e.config.peep.isHotelGuest)
				.Select(e => e.id)
				.ToList();
			peeps.ForEach(Game.ctx.sim.peeps.KillPeepAtShutdown);

			_frontdesks = null;
			OnRoomCountChanged.Clear();
			OnReservationLoadingFinished.Clear();
			OnRatingsChanged.Clear();
			OnReservationsChanged.Clear();
			goals.Release();
			goals = null;

			_summaries.Clear();
			settings = null;
		}

		internal void DoDailyUpdate()
		{
			data.allratings.RotateThoughtLogsAndRatings();
			data.dailyrevs.RotateDaily();
		}

		internal void DoMinuteUpdate()
		{
			goals.DoMinuteUpdate();

			if (_entriesPendingUpdate)
			{
				var processing = ProcessPendingReservations();
				if (!processing)
				{
					//	when we don't have any more pending reservations
					//	then update the reservation summary
					UpdateReservationSummaries();
				}
				// Keeps processing on later minute ticks until no pending entries remain.
				_entriesPendingUpdate = processing;
			}
		}

		void UpdateExpectedDailyRevenue()
		{
			data.dailyrevs.todayexpected = 0;
			for ( var i = 0; i < data.entries.Count; i++ )
			{
				var entry = data.entries[i];
				if ( entry.hasReservation )
				{
					var roomdef = entry.FindRoomDef();
					// Expected revenue sums the truncated nightly rate of every room that
					// currently has a reservation.
					var rate = (int)ComputeRoomRate(roomdef);
					data.dailyrevs.todayexpected += rate;
				}
			}
		}

		void UpdateReservationSummaries()
		{
			_summaries.Clear();

			// Totals are stored under ID_TOTALS alongside per-room-def entries, so callers can
			// read either from the same dictionary.
			var totals = new HotelReservationSummary{ roomdefid=HotelReservationSummary.ID_TOTALS };
			for ( var i = 0; i < data.entries.Count; i++)
			{
				var entry = data.entries[i];

				HotelReservationSummary summary;
				// The summary is a struct, so it is written back to the dictionary after each
				// change below.
				if (!_summaries.TryGetValue(entry.roomdefid, out summary))
				{
					summary = new HotelReservationSummary { roomdefid = entry.roomdefid };
				}

				++summary.roomstotal;
				++totals.roomstotal;

				if (entry.hasReservation) {
					++summary.roomsreserved;
					++totals.roomsreserved;
				}

				_summaries[entry.roomdefid] = summary;
			}

			_summaries[totals.roomdefid] = totals;

			UpdateExpectedDailyRevenue();

			OnReservationsChanged.Invoke();
		}

		/// <summary>
		/// Unsafe: The returned dictionary contains live tally of reservations with
		/// key <see cref="HotelReservationSummary.ID_TOTALS"/> for overall tally.
		/// </summary>
		public Dictionary<string, HotelReservationSummary> GetReservationSummariesUnsafe()
		{
			return _summaries;
		}

		IRandom GetRng() { return Game.ctx.sim.player.GetRng("hotels"); }

		static bool IsEntityAFrontDesk(Entity e)
		{
			return e != null
				&& e.config.unit != null
				&& e.config.unit.tags != null
				&& e.config.unit.tags.Contains("hotel-front-desk");
		}

		void OnEntityAdded(GameEvent gev)
		{
			var e = Game.ctx.entityman.Find(gev.eid);
			var raiseEvt = false;

			if ( IsEntityAFrontDesk(e) )
			{
				_frontdesks.Add(e);
				raiseEvt = true;
			}

			if ( e.config.hotelroom != null )
			{
				data.AddEntryForRoom(e);
				raiseEvt = true;
			}

			if (raiseEvt)
			{
				OnRoomCountChanged.Invoke();
			}
		}

		void OnBeforeEntityRemoved(GameEvent gev)
		{
			var e = Game.ctx.entityman.Find(gev.eid);
			var raiseEvt = false;

			if ( IsEntityAFrontDesk(e) )
			{
				_frontdesks.Remove(e);

				// Removing the last desk cancels every reservation, checks out all residents and
				// cancels booked performers, since no one can check in without a desk.
				if ( _frontdesks.Count == 0 )
				{
					OnAllDesksRemoved();
				}

				raiseEvt = true;
			}

			if ( e.config.hotelroom != null )
			{
				// Every peep assigned to the removed room is killed before its entry goes, so none
				// keeps a hotelroomid pointing at a missing room.
				tmp_residents.AddRange(Game.ctx.entityman.GetCachedPeepEntitiesUnsafe()
					.Where(ee=>ee.data.peep.hotelroomid == gev.eid)
					.Select(ee=>ee.id));

				while ( tmp_residents.Count > 0 )
				{
					Game.ctx.sim.peeps.KillAndRemovePeep( tmp_residents.RemoveLast() );
				}

				var entry = data.FindEntryForRoom(e);
				// Clearing guest ids before removing keeps later check-out lookups from matching
				// guests to this entry.
				if ( entry.guestids.Count > 0 )
				{
					entry.guestids.Clear();
				}

				data.RemoveEntryForRoom(e.id);
				raiseEvt = true;
			}

			if (raiseEvt)
			{
				OnRoomCountChanged.Invoke();
			}
		}

		void OnAllDesksRemoved()
		{
			//	all desks removed so remove all guests that don't exist anymore
			//	stop all hotel-related actions
			foreach (var entry in data.entries)
			{
				// Passing true also resets lastcheckoutday to -1.
				entry.ClearReservation(true);
			}

			//	clean the residents while we're at it
			var residents = Game.ctx.entityman.GetCachedPeepEntitiesUnsafe()
				.Where(ee=>ee.data.peep.hotelroomid != 0)
				.ToList();
			while (residents.Count > 0)
			{
				var peep = residents.RemoveLast();
				peep.components.script.Abort(true);
				// Scripts are aborted first so guests do not keep running hotel actions while
				// being checked out.
				GuestTryCheckOut(peep, false);
			}

			//	remove those prematurely booked events as well
			var bookedEvents = Game.ctx.sim.eventspaces.data.performers
				.Where(per => per.isBooked)
				.ToList();
			foreach ( var booking in bookedEvents )
			{
				Game.ctx.sim.eventspaces.CancelPerformer(booking);
			}

			UpdateReservationSummaries();
		}

		public Entity GetFrontDeskOrNull()
		{
			return _frontdesks != null && _frontdesks.Count > 0 ? GetRng().PickElement(_frontdesks) : null;
		}

		public bool HasAnyFrontDesk { get { return _frontdesks != null && _frontdesks.Count > 0; } }

		public void InterceptRemoveFrontDesk(System.Action OkCallback)
		{
			// Only removing the last desk asks for confirmation; otherwise the callback runs at
			// once.
			var removinghotelslift = _frontdesks != null && _frontdesks.Count == 1;
			if (removinghotelslift)
			{
				UI.Popups.OkCancelPopup.Show(Loc.Get("ui.hotelrooms.frontdeskwarning"), OkCallback, null);
			}
			else
			{
				OkCallback.Invoke();
			}
		}

		public bool IsRoomDirty(Entity room)
		{
			return room.components.hotelroom.isDirty;
		}

		public void SetRoomDirty(Entity room)
		{
			room.components.hotelroom.SetDirty(true);

			//	add the support task to clean this room
			var dailyhours = room.config.hotelroom.cleanhours.Evaluate();
			Game.ctx.sim.support.AddTaskIfNotStarted(SupportTaskType.ServiceHotelHousekeeping, room.id, dailyhours);
		}

		public void SetRoomClean(Entity room)
		{
			room.components.hotelroom.SetDirty(false);
		}

		public List<ServiceRequestConfig> GetNeededServices(EntityTemplate config)
		{
			var roomdef = this.settings.FindRoomDefByTemplate(config.template);
			return roomdef.needservices;
		}

		public void ProcessCheckInTime(Entity room)
		{
			var entry = data.FindEntryForRoom(room);
			// Spawning needs a desk because each guest is sent to one picked at random.
			if (_frontdesks == null || _frontdesks.Count == 0 || entry == null || !entry.isReadyForSpawning) return;

			//	find out what kind of peep we're spawning
			var roomdef = entry.FindRoomDef();
			var guestdef = entry.FindGuestDef();
			int roomrate = (int)ComputeRoomRate(roomdef);

			while ( entry.tospawn > 0 )
			{
				--entry.tospawn;

				//	at this very moment, spawn one guest peep from the guest def.
				var templatename = room.data.ident.rng.PickElement(guestdef.npctemplates);
				var peep = Game.ctx.sim.peeps.SpawnHotelGuest(templatename, GetFrontDeskOrNull().id);
				entry.guestids.Add(peep.id);

				if (!peep.config.peep.isHotelGuest)
				{
					Logger.Warning("Spawned non-hotelguest peep for hotel room check in! room = " + room.GetUniqueName() + ", peep template = " + peep.config.template);
				}

				//	give this peep the information about their stay
				peep.data.peep.hotelroomid = room.id;
				peep.data.peep.hotelguestid = entry.guestdefid;
				peep.data.peep.eventstate = new PeepData.EventState { eventid=entry.eventid, atevent=false };
				// Only the last guest spawned for the room carries the nightly rate; earlier ones
				// get 0, so one group pays once. With tospawn 3, guests get 0, 0, then the full
				// rate.
				peep.data.peep.hotelguestrate = entry.tospawn != 0 ? 0 : roomrate;

				//	if there are any events in the venue, attempt to assign someone
				if (guestdef.performer)
				{
					// A performer room hands the spawned peep to its performer record, which also
					// overwrites the peep's name and gender.
					var performerrecord = Game.ctx.sim.eventspaces.FindRecordForPerformerHotelRoom(room);
					if (performerrecord != null) {
						performerrecord.peepid = peep.id;

						//	this is long-lasting important data for the performer to keep now
						peep.data.peep.name = performerrecord.name;
						peep.data.peep.gender = performerrecord.gender;
					}
				}

				//	have this person go to reception
				var script = peep.components.script;
				// Each guest waits tospawn * 3 seconds before walking to the desk, so with 3 to
				// spawn the waits are 6, 3 and 0 and the group arrives staggered.
				script.AddScript(new List<MideTra.AI.Action> { new ActionPause(entry.tospawn * 3f) }); //	simulate people walking
				script.AddScript( Game.ctx.schedule.CreateTaskScript(peep, CHECK_IN_SCRIPT_NAME) );
			}
		} //	entry point of 'spawning' guests for hotel rooms.

		public Entity FindGuestHotelRoom(Entity guest)
		{
			var roomid = guest.data.peep.hotelroomid;
			var room = Game.ctx.entityman.Find(roomid);

			if (room == null || room.config.hotelroom == null)
				return null;

			return room;
		}

		public Entity GuestCheckIn(Entity peep)
		{
			var room = FindGuestHotelRoom(peep);
			if (room == null) return null;

			peep.components.peep.ForceHomeForHotelGuest(room.id);

			OneTimeHintUtil.ShowHint("hints.hotels.firstguest");
			var performerrecord = Game.ctx.sim.eventspaces.FindRecordForPerformer(peep);
			if (performerrecord != null)
			{
				OneTimeHintUtil.ShowHint("hints.hotels.firstvip");
			}

			Game.serv.achievements.OnAfterCheckin(room);

			return room;
		}

		public bool DoesHaveGuestsCheckedIn(Entity room)
		{
			var entry = data.FindEntryForRoom(room);
			return entry.isFinishedSpawningGuests;
		}

		public void GuestDailyPayAndDirtyRoom(Entity peep)
		{
			var room = FindGuestHotelRoom(peep);
			if ( room == null ) return;

			//	stop them from dirty rooms twice if they're peep of many
			if ( !peep.data.peep.IsPrimaryHotelRoomGuest ) return;

			PayForRoom(room, peep);
			SetRoomDirty(room);
		}

		public bool GuestTryCheckOut(Entity peep, bool recordThoughts = true)
		{
			//	check if the guest should really check out anytime
			var entry = this.data.FindReservationAssignedToGuest(peep);
			// A guest checks out only once they are no longer in their room entry's guest ids,
			// which happens when the reservation is cleared.
			var shouldCheckOutNow = entry == null;
			if (shouldCheckOutNow)
			{
				// forget what home they were staying
				peep.components.peep.ForceHomeForHotelGuest(0);

				//	if primary peep for the room, collect the thoughts for the day
				if (peep.data.peep.IsPrimaryHotelRoomGuest && recordThoughts)
				{
					var room = FindGuestHotelRoom(peep);
					if (room != null)
					{
						RecordGuestThoughtsAtCheckout(room, peep);
						Game.serv.achievements.OnAfterCheckout();
					}
				}
			}

			return shouldCheckOutNow;
		}

		public Money ComputeRoomRate(string roomtemplate)
		{
			var roomdef = settings.FindRoomDefByTemplate(roomtemplate);
			return ComputeRoomRate(roomdef);
		}

		public Money ComputeRoomRate(HotelRoomDef roomdef)
		{
			// A missing room def yields a rate of 0 rather than failing.
			if ( roomdef == null ) return (Money) 0;

			var rate = roomdef.dailyrate.Evaluate();
			var mult = this.data.GetRoomCostMultiplier(roomdef) * this.data.globalroommultiplier;
			// Rate times room multiplier times global multiplier, rounded to the nearest whole
			// unit: a 100 rate at 1.5 and 0.9 gives 135.
			var deducted = (Money) (float) Math.Round(rate * mult);
			return deducted;
		}

		void PayForRoom(Entity room, Entity peep)
		{
			// this is what they're paying as of check in time	
			var mon = (Money) peep.components.peep.TryPayForHotelRoom(room);
			// Revenue is recorded only when something is actually paid and the room def is found.
			if ( mon > (Money) 0 ) {

				// record the revenue for today
				var roomdef = settings.FindRoomDefByTemplate(room.config.template);
				if ( roomdef != null ) {
					data.dailyrevs.AddRevsToday(roomdef, mon);
				}
			}
		}

		void OnDailyReservationsCallback()
		{
			var currentday = Game.ctx.clock.currentDayNumber;
			// The alarm may fire more than once per day; this guard makes the daily booking run at
			// most once per day number.
			if (currentday <= _lastResDay) return; //	another guard to prevent daily processing more than once
			_lastResDay = currentday;

			//	assume queue-ing reservation entries, process one after another to full occupancy
			_entriesPendingUpdate = true;

			//	clear and compile the list of reservations need doing
			DailyClearCompletedReservations();
			DailyRefillGuestPools();
		}

		void DailyClearCompletedReservations()
		{
			//	clear any end-of-term reservations.
			var today = Game.ctx.clock.currentDayNumber;
			data.ClearCompletedReservations(today);
		}

		internal void ReassignReservationToPerformer(PerformerRecord performer, Entity room)
		{
			var entry = data.FindEntryForRoom(room);
			var guestdef = performer.guestdef;
			var staydays = guestdef.GetRandomStayDays(GetRng());
			var spawn = 1;
			var eventid = 0;
			// Replaces any current booking with a single performer guest and no event id, starting
			// today.
			entry.ClearReservation();
			entry.SetReservation(guestdef, spawn, eventid, staydays, Game.ctx.clock.currentDayNumber);

			//	changed reservation, rerun spawning
			//	in order to be checked in, the room needs an available front desk
			//	however, checking in should happen when the next 'cycle' happens
			//	do not just call this immediately.
			room.components.hotelroom.OnReservationChanged();
		}

		void DailyRefillGuestPools()
		{
			var rng = GetRng();

			//	clear out all pool lists, otherwise we're holding more and more guest reservations which then skew our daily operations
			//	keep in mind that the previously unprocessed guests will be forgotten here too
			foreach ( var kv in data.waitlist ) {
				kv.Value.Clear();
			}

			//	regenerate the guest pools based on their refill count
			foreach ( var pool in settings.guestpools ) {
				var range = new RandomRangeF(pool.refillmin.Evaluate(), pool.refillmax.Evaluate());
				var guests = (int) Math.Round( rng.Generate(range) );
				PopulateGuestPool(pool, guests, 0, rng);
			}

			//	additional peeps from the performer pools if events are scheduled
			var performers = Game.ctx.sim.eventspaces.DailyUpdatePerformersAndFindEvents();
			foreach ( var performer in performers ) {
				var performerdef = performer.def;
				var attendrange = performer.GetPeepRangeEffective();
				performer.eventattendees = rng.Generate(attendrange);

				var totalpools = performerdef.guestpools.Count;

				// Attendees are split evenly across the performer's guest pools, rounding up: 10
				// attendees over 3 pools gives groups of 4 per pool, 12 guests in all.
				var groupsize = totalpools != 0
					? (int) Math.Ceiling( (float)performer.eventattendees / (float)totalpools )
					: 0;

				foreach ( var guestdefid in performer.def.guestpools )
				{
					var guestdef = settings.FindGuestDefById(guestdefid);
					PopulateGuestPool(guestdef, groupsize, performer.eventid, rng);
				}
			}

			//	finally, sort the pools, so guests with upcoming performer events get booked first
			foreach (var kv in data.waitlist)
			{
				// Sorting after all pools are filled puts event-bound groups ahead of ordinary
				// ones for booking.
				var entries = kv.Value;
				entries.Sort(CountSorterDescending);
			}
		}

		static readonly Comparison<HotelRoomCandidate> CountSorterDescending =
			(a, b) => {
				// Sorts by eventid descending first, so any group tied to a performer event comes
				// before groups with eventid 0, then by group size, largest first.
				var diff = Math.Sign(b.eventid - a.eventid);
				if (diff != 0) return diff;
				return Math.Sign(b.count - a.count);
			};

		public struct HotelRoomCandidate
		{
			public int count;
			public int eventid; //	has priority if it has a scheduled performance; 0 = None.
			public const int NOEVENT = 0;
		}

		public void PopulateGuestPool(HotelGuestDef guestdef, int count, int eventid, IRandom rng)
		{
			var grouping = data.waitlist.FindOrMakeSubList(guestdef.id);
			// A count of zero or less adds no groups.
			while ( count > 0 )
			{
				// Group size is clamped to what is left, so the total added always equals count:
				// with count 5 and a roll of 4, groups are 4 then at most 1.
				var peopleingroup = guestdef.GetRandomGuestCount(rng).Clamp(1, count);

				count -= peopleingroup;
				grouping.Add(new HotelRoomCandidate { count = peopleingroup, eventid = eventid });
			}
		}

		bool ProcessPendingReservations()
		{
			tmp_pending.Clear();
			// At most five pending rooms are booked per minute tick, spreading the work over
			// several frames; returns false once none are left so summaries are rebuilt only after
			// booking finishes.
			tmp_pending.AddRange(data.entries
				.Where(e => e.status == ReservationEntry.Status.Pending)
				.Take(ROOM_ENTRIES_PER_FRAME));
			if (tmp_pending.Count == 0) return false;

			tmp_pending.ForEach(ProcessPendingReservation);
			tmp_pending.Clear();

			return true;
		}

		static readonly ResScoringComparer ResScoringComparerInstance = new ResScoringComparer();
		struct ResScoringComparer : IComparer<ResScoring>
		{
			public int Compare(ResScoring x, ResScoring y)
			{
				return Math.Sign(x.score - y.score);
			}
		}

		struct ResScoring
		{
			public HotelGuestDef def;
			public float score;
		}

		static List<ResScoring> tmp_scores = new List<ResScoring>(32);
		void ProcessPendingReservation(ReservationEntry entry)
		{
			var guestpools = settings.guestpools;

			tmp_scores.Clear();
			// The entry is marked not found up front, so every exit below without a match leaves
			// it out of the Pending state and it is not picked again until it is cleared.
			entry.SetReservationNotFound();
			var room = entry.FindRoomEntity();
			if ( room == null || room.config.hotelroom == null )
			{
				Logger.Warning("Unexpectedly processing reservation for missing room id " + entry.roomid);
				return; //	room hasn't been created yet, probably in another session
			}

			//	skip this room if its utility needs aren't met yet
			//	dominant species problem is usually what happens here
			var isavailable = room.components.unit.AreAllUtilityNeedsSatisfied();
			// Rooms missing utilities stay GuestsNotFound until the next daily clear makes them
			// Pending again.
			if ( !isavailable )
			{
				return;
			}

			var roomdef = room.components.hotelroom.roomdef;
			var rate = roomdef.dailyrate.Evaluate();
			for ( var i = 0; i < guestpools.Count; i++ )
			{
				var guestdef = guestpools[i];
				var score = ScoreRoom(room, rate, guestdef);
				tmp_scores.Add( new ResScoring{def=guestdef, score=score});
			}

			//	pop highest score
			//	if none, then pop from random group
			tmp_scores.Sort(ResScoringComparerInstance);
			// The list is sorted ascending by score, so removing the last element takes the best
			// score each pass; scores of zero or below never book.
			while (tmp_scores.Count > 0)
			{
				var scoring = tmp_scores.RemoveLast();
				if (scoring.score <= 0f) continue; //	highest score is not even b- skip

				var desiredpool = data.waitlist.FindOrNull(scoring.def.id);
				if ( desiredpool == null ) continue;

				//	find someone within the max group size limit
				var idxwithinmaxgroup = FindIndexOfLessOrEquals(desiredpool, roomdef.maxguestcount);
				if (idxwithinmaxgroup >= 0)
				{
					int gstospawn;
					var candidate = desiredpool[idxwithinmaxgroup];
					gstospawn = candidate.count;

					var eventid = desiredpool[idxwithinmaxgroup].eventid;
					desiredpool.RemoveAt(idxwithinmaxgroup);

					var staydays = scoring.def.GetRandomStayDays(GetRng());
					entry.SetReservation(scoring.def, gstospawn, eventid, staydays, Game.ctx.clock.currentDayNumber);

					//	changed reservation, rerun spawning
					//	in order to be checked in, the room needs an available front desk
					//	however, checking in should happen when the next 'cycle' happens
					//	do not just call this immediately.
					room.components.hotelroom.OnReservationChanged();

					break; //	no need further scoring as we've found the best match
				}
			}
		}

		/// <summary>
		/// Returns the first group whose count fits the room; because pools are sorted largest
		/// first within each event tier, this is the largest fitting group of the highest-priority
		/// tier, or -1 if none fit.
		/// </summary>
		int FindIndexOfLessOrEquals(List<HotelRoomCandidate> groups, int maxgroupsize)
		{
			//	sorted by count starting from the highest to lowest
			//	find the highest count that's within the limit

			//	since we're finding by epicenter design (largest groups to smalls groups)
			//	if we encounter non-matching case then it's the end for this tier
			for (var i = 0; i < groups.Count; i++)
			{
				if (groups[i].count <= maxgroupsize)
					return i;
			}

			return -1;
		}

		float ScoreRoom(Entity room, float dailyrate, HotelGuestDef guestdef)
		{
			var candidates = data.waitlist.FindOrNull(guestdef.id);
			if ( candidates == null || candidates.Count == 0 )
			{
				return -1f;
			}

			var maxspend = guestdef.maxspend.Evaluate();
			if ( maxspend < dailyrate )
			{
				return -1f;
			}

			//	for now, just use one tag
			//	later it might be multiple and we'll have to score them somehow
			var score = 0f;
			var tags = room.config.unit.tags;
			var scores = guestdef.roomscores;
			foreach (var kv in scores)
			{
				if (tags.Contains(kv.Key))
				{
					score += kv.Value;
				}
			}

			//	apply a small penalty to being dirty
			//	remove 50% of the bonuses, if there are bonuses to remove in the first place
			//	we're not disqualifying the room score in this step, that was already done at the start
			//	because doing so would mean that some reservation entries might never be processed if the rooms never get cleaned
			//	on the other hand, we still want to prioritize clean rooms as we get bonuses and stuff
			if ( score > 0f && room.components.hotelroom.isDirty )
			{
				score /= 2f;
			}

			return score;
		}

		public ReservationEntry GetRoomReservationUnsafe(Entity room)
		{
			return data.FindEntryForRoom(room);
		}

		public HotelStats GenerateAllStats()
		{
			var stats = new HotelStats();
			var today = Game.ctx.clock.currentDayNumber;

			stats.allrooms = data.entries.Select(res => {
				var room = res.FindRoomEntity();
				return new HotelStats.Room {
					entity = room,
					def = settings.FindRoomDefByTemplate(room.config.template),
					dirty = IsRoomDirty(room),
					occupied = res.IsReservedOnDay(today)
				};
			}).ToList();

			var groupedbydef = stats.allrooms
				.GroupBy(room => room.def)
				.ToDictionary(group => group.Key.id, group => group.ToList());

			stats.allcategories = settings.roomtypes.ToDictionary(def => def, def => {
				var rooms = groupedbydef.FindOrNull(def.id);
				var category = new HotelStats.Category { def = def };
				if (rooms != null)
				{
					category.total = rooms.Count();
					category.occupiedcount = rooms.Where(room => room.occupied).Count();
					category.dirtycount = rooms.Where(room => room.dirty).Count();
				}
				return category;
			});

			return stats;
		}

		public void OnHotelGuestLoggedThought(Entity peep, PeepThought thought, float valence)
		{
			if (peep.data.peep == null || !peep.data.peep.IsPrimaryHotelRoomGuest) return;

			//	routine thoughts don't count towards the stay
			if (thought == PeepThought.Noop || thought == PeepThought.GoingHome || thought == PeepThought.GoingToWork) return;

			var room = FindGuestHotelRoom(peep);
			if (room == null) return;

			var entry = data.FindEntryForRoom(room);
			if (entry == null) return;

			if (!entry.guestthoughts.Contains(thought))
			{
				entry.guestthoughts.Add(thought);
			}
		}

		[System.Diagnostics.DebuggerDisplay("ReservationEntry: {roomid} / {roomdefid} / {status}")]
		public class ReservationEntry
		{
			public int roomid;
			public enum Status
			{
				Pending,			//	waiting for next game cycle to evaluate which peep is being staying
				GuestsAssigned,		//	had a match from waitlist, ready to spawn guests peepcon
				GuestsNotFound,		//	sorry, not possible this cycle, will retry next cycle
			};
			public Status status;

			public float baseprice;
			public string roomdefid;

			//	why are these here?
			//	this is because it takes multiple cycles to spawn a group of peeps that must be checked in to this room
			//	so these are state variables
			public string guestdefid;
			public List<int> guestids = new List<int>();

			public List<PeepThought> guestthoughts = new List<PeepThought>();

			public int tospawn;
			public int eventid;

			//	set when we have a proper reservation
			//	if ClearReservation() is executed then days are set to 0
			//	otherwise they are not cleared - and handling this requires two conditions - isCheckInOnDay(), and isReservedOnDay()
			public int checkinday;
			public int checkoutday;
			//	stores the day on which we taken out reservations previously
			public int lastcheckoutday;

			public bool hasReservation { get { return status == Status.GuestsAssigned; } }
			/// <summary>
			/// Ready to spawn only while no guests have been spawned yet, so spawning for an entry
			/// runs once per reservation.
			/// </summary>
			public bool isReadyForSpawning { get { return status == Status.GuestsAssigned && guestids.Count == 0; } }
			public bool isFinishedSpawningGuests { get { return status == Status.GuestsAssigned && tospawn==0; } }
			/// <summary>
			/// A stay counts as reserved while checkoutday is after today; on the checkout day
			/// itself it is no longer reserved.
			/// </summary>
			public bool IsReservedOnDay(int today) { return hasReservation && checkoutday > today; }
			public int GetReservationDaysLeft(int today)
			{
				return hasReservation ? Math.Max(checkoutday - today, 0) : 0;
			}
			public bool IsCheckInOnDay(int today) { return checkinday == today; }

			public void ClearReservation(bool clearing = false)
			{
				status = Status.Pending;
				guestdefid = null;
				tospawn = 0;
				eventid = 0;
				guestids.Clear();
				checkinday = 0;
				checkoutday = 0;
				if (clearing) {
					// -1 marks no previous checkout; without the flag the last checkout day is
					// kept.
					lastcheckoutday = -1; //	if we are clearing, reset the day to invalid
				}
			}

			public void SetReservationNotFound()
			{
				ClearReservation(false);
				// ClearReservation runs first so no old guests or days leak into the not-found
				// state.
				status = Status.GuestsNotFound;
			}

			public void SetReservation(HotelGuestDef guestdef, int gueststospawn, int eventid, int staydays, int today)
			{
				this.status = Status.GuestsAssigned;
				this.guestdefid = guestdef.id;
				this.tospawn = gueststospawn;
				this.eventid = eventid;
				this.checkinday = today;
				// A stay of 2 days booked on day 10 checks out on day 12.
				this.checkoutday = today + staydays;
				lastcheckoutday = checkoutday;
			}

			public Entity FindRoomEntity()
			{
				return Game.ctx.entityman.Find(roomid);
			}

			public HotelRoomDef FindRoomDef()
			{
				var room = FindRoomEntity();
				return room != null ? Game.serv.globals.settings.hotels.FindRoomDefByTemplate(room.config.template) : null;
			}

			public HotelGuestDef FindGuestDef()
			{
				return guestdefid != null ? Game.serv.globals.settings.hotels.FindGuestDefById(guestdefid) : null;
			}

			internal void RefreshRoomEntryCachedDatas()
			{
				//	room entry data are not serialized, so it will become stale after we deserialize
				//	in that case, we'll get null when we find for the entity
				//	this we need to account for when we are doing PostLoad
				var room = FindRoomEntity();
				if (room != null) {
					baseprice = room.components.hotelroom.roomdef.dailyrate.value;

					//	cache room def id too
					var roomdef = Game.serv.globals.settings.hotels.FindRoomDefByTemplate( room.config.template );
					roomdefid = roomdef != null ? roomdef.id : null;
				}
			}

			public static int SortByPriceDescending(ReservationEntry x, ReservationEntry y)
			{
				// Most expensive rooms first, so pending booking and the per-tick limit reach
				// pricier rooms before cheaper ones.
				return Math.Sign( y.baseprice - x.baseprice );
			}

			public static bool Matcher(int id, ReservationEntry entry)
			{
				return id == entry.roomid;
			}
		}

		public struct Rating
		{
			public int positive;
			public int total;
			public float percent { get { return total != 0 ? (float) positive / (float) total : 0f; } }
		}

		public class RoomThoughts : IObjectPoolElement
		{
			public string name; //	for UI display purposes
			public int roomid; //	for aggregation purposes (same 'name' doesn't necessarily mean 'same peeple', so using id)
			public List<PeepThought> ths = new List<PeepThought>();
			public float score;
			
			public void Reset()
			{
				//	null it for early gc processing
				name = null;
				roomid = 0;
				score = 0f;
				ths.Clear();
			}

			public uint GetSourceId()
			{
				return (uint) (name != null ? name.GetHashCode() : 0);
			}
		}

		//	per room - to account for scenario where one room gets high ratings while the other gets lower ratings
		//	the room thoughts are what guests log at time of checkouts
		//	might overwrite multiple times depending on how many peeps were checked in there

		//	these are collected at checkout time for today, and they are shown to the player
		//	next day, YESTERDAY, we collect the summary of those completed at checkout, by room first
		//	during next midnight, TODAY will be overwritten
		//	and DailyRotate() should do two things - yesterday = today, and today = new

		public class AllRatings
		{
			private static readonly ObjectPool<RoomThoughts> s_roomThoughtsPool;
			static AllRatings()
			{
				s_roomThoughtsPool = new ObjectPool<RoomThoughts>();
				s_roomThoughtsPool.Initialize();
			}

			public Rating yesterday; //	yesterday's hotel ratings, shown visually next day
			public Rating today; //	today's hotel ratings, collected at checkout, shown visually as distinct stars
			public Rating recent; //	average of ^^, shown as stars, dynamically updated
			public Rating overall; //	always grows; shown as stars, dynamically updated

			public List<RoomThoughts> rtsyesterday = new List<RoomThoughts>();
			public List<RoomThoughts> rtstoday = new List<RoomThoughts>();

			RoomThoughts FindOrAddRoomThoughts(List<RoomThoughts> list, int roomid, string name)
			{
				//	look for it in today's ratings
				//	alocate a room thought list if we found nothing in today's list
				for (int i = 0, n = rtstoday.Count; i < n; i++)
				{
					var rts = rtstoday[i];
					if (rts.roomid == roomid)
						return rts;
				}

				var thoughts = s_roomThoughtsPool.Allocate();
				thoughts.roomid = roomid;
				thoughts.name = name;
				list.Add(thoughts);
				return thoughts;
			}

			static void ClearThoughtList(List<RoomThoughts> list)
			{
				while (list.Count > 0)
				{
					var thoughts = list.RemoveLast();
					s_roomThoughtsPool.Free(thoughts);
				}
			}

			public void AddThoughtToday(Entity room, Entity peep, PeepThought thought, float score)
			{
				var rtoday = FindOrAddRoomThoughts(rtstoday, room.id, peep.data.peep.name);
				rtoday.ths.Add(thought);
				rtoday.score += score;
			}

			/// <summary>
			/// A total score of exactly 0 counts as a positive review.
			/// </summary>
			public static bool WasPeepSatisfiedWithStay(float score)
			{
				// sum of all thoughts >= 0 = positive rating, else negative
				return score >= 0f;
			}

			public void AddScoreToday(float score)
			{
				++overall.total;
				++today.total;

				// sum of all thoughts >= 0 = positive rating, else negative
				if (WasPeepSatisfiedWithStay(score)) {
					++overall.positive;
					++today.positive;
				}

				RefreshRecentRatings();
			}

			public void RotateThoughtLogsAndRatings()
			{
				var rtemp = rtsyesterday;
				// The lists are swapped, not copied, so the old yesterday list is recycled as the
				// new today and its elements go back to the pool.
				rtsyesterday = rtstoday;
				rtstoday = rtemp;
				// clear "today"
				ClearThoughtList(rtstoday);

				//	yesterday becomes today's
				yesterday = today;
				today = new Rating();

				RefreshRecentRatings();
			}

			void RefreshRecentRatings()
			{
				//	recent is sum of yesterday and today
				recent.positive = today.positive + yesterday.positive;
				recent.total = today.total + yesterday.total;
			}

			public void RemoveNegativeReviews()
			{
				// Drops negative reviews by making totals equal the positives; overall is left
				// unchanged.
				today.total = today.positive;
				yesterday.total = yesterday.positive;
				RefreshRecentRatings();
			}
		}

		//	to take note of revenue
		public class DailyRevs
		{
			public int todayexpected;
			public Dictionary<string, int> yesterday = new Dictionary<string, int>();
			public Dictionary<string, int> today = new Dictionary<string, int>();

			public void RotateDaily()
			{
				// Swaps the dictionaries so no new one is allocated each day; the old yesterday
				// becomes the cleared today.
				var ytd = yesterday;

				yesterday = today;
				today = ytd;
				today.Clear();
			}

			//	accrued daily when we check in the peep into the room
			public void AddRevsToday(HotelRoomDef def, Money amount)
			{
				today.Increment(def.id, (int)amount);
			}

			public Money GetYesterdaysRevs(HotelRoomDef def)
			{
				float revs = yesterday.FindOrDefault(def.id);
				return new Money(revs);
			}
		}

		//	effectively the only thing we need to serialize in hotel manager
		//	include some other helpers too maybe
		public class HotelManagerData
		{
			/// <summary>
			/// Defines a list of reservations for guestdef ids = { first guest reservations, second guest reservations, ... }
			/// </summary>
			public Dictionary<string, List<HotelRoomCandidate>> waitlist = new Dictionary<string, List<HotelRoomCandidate>>();

			public Dictionary<string, List<HotelRoomCandidate>> eventlist = new Dictionary<string, List<HotelRoomCandidate>>();

			//	should be sorted by room type, most expensive to cheapest
			//	gets sorted at daily refill
			//	reservations such as these only get invalidated if the room disappears
			//	so we don't do precautions (yet)
			public List<ReservationEntry> entries = new List<ReservationEntry>();

			//	gets serialized
			public Dictionary<string, float> roomcostmultipliers = new Dictionary<string, float>();

			public float globalroommultiplier = 1f;

			public AllRatings allratings = new AllRatings();
			public DailyRevs dailyrevs = new DailyRevs();

			private Dictionary<int, ReservationEntry> _entriescache = new Dictionary<int, ReservationEntry>();

			public bool HasEntryForRoom(Entity room)
			{
				return FindEntryForRoom(room) != null;
			}

			public ReservationEntry FindEntryForRoom(Entity room)
			{
				return FindEntryForRoomId(room.id);
			}

			public ReservationEntry FindEntryForRoomId(int roomid)
			{
				return _entriescache.FindOrNull(roomid);
			}

			public void RemoveEntryForRoom(int roomid)
			{
				_entriescache.Remove(roomid);

				// Walks backwards because SwapRemoveAt moves the last item into the removed slot;
				// the list is sorted again afterwards since swapping breaks the price order.
				for (int i = entries.Count-1; i >= 0; --i )
				{
					if (entries[i].roomid == roomid)
					{
						entries.SwapRemoveAt(i);
					}
				}

				entries.Sort(ReservationEntry.SortByPriceDescending);
			}

			public void AddEntryForRoom(Entity room)
			{
				var entry = new ReservationEntry { roomid = room.id };
				entry.RefreshRoomEntryCachedDatas();

				// The lookup cache and the list must always hold the same entries; every add and
				// remove updates both.
				_entriescache[room.id] = entry;
				entries.Add(entry);
				entries.Sort(ReservationEntry.SortByPriceDescending);
			}

			public void ClearCompletedReservations(int today)
			{
				//	clear any end-of-term reservations.
				var count = entries.Count;
				for ( var i = 0; i < count; i++ )
				{
					var entry = entries[i];
					//	use >=, not == in case we somehow missed a day, in which case we're in the following day
					if ( !entry.IsReservedOnDay(today) )
					{
						entry.ClearReservation();
					}
				}
			}

			public float GetRoomCostMultiplier(HotelRoomDef def)
			{
				// Room defs with no stored multiplier use 1.
				return roomcostmultipliers.FindOrDefault(def.id, 1f);
			}

			public void SetRoomCostMultiplier(HotelRoomDef def, float value)
			{
				roomcostmultipliers[def.id] = value;
			}

			public ReservationEntry FindReservationAssignedToGuest(Entity guest)
			{
				var entry = FindEntryForRoomId( guest.data.peep.hotelroomid );
				// A guest whose room has no entry is treated as unassigned.
				var isassigned = entry != null && entry.guestids.Contains( guest.id );
				return !isassigned ? null : entry;
			}

			internal void OnAfterLoad()
			{
				//	prepare reservation entries first
				//	re-sort just in case the data has been changed between save-load
				entries.ForEach(e=>e.RefreshRoomEntryCachedDatas());
				// Sorting again after load keeps the price order if room prices changed between
				// save and load.
				entries.Sort(ReservationEntry.SortByPriceDescending);

				//	then, cross-reference it into the dictionary we use for fast look-ups at run-time
				_entriescache.Clear();
				entries.ForEach(e=> {
					// Add throws on a duplicate room id, so saved entries must be unique per room.
					_entriescache.Add(e.roomid, e);
				});

				//	after loading save file, make sure we have all the base multipliers initialized
				foreach (var def in Game.serv.globals.settings.hotels.roomtypes)
				{
					// Room types added after the save get a default multiplier of 1.
					if (!roomcostmultipliers.ContainsKey(def.id))
						roomcostmultipliers.Add(def.id, 1f);
				}
			}
		}

		public class HotelStats
		{
			//	we're using a fixed rating now
			public float hotelrating = 0.75f;

			public List<Room> allrooms;
			public Dictionary<HotelRoomDef, Category> allcategories;

			public struct Category
			{
				public HotelRoomDef def;
				public int total;
				public int occupiedcount;
				public int dirtycount;
				public int cleancount { get { return total - dirtycount; } }
				public float occupiedrate { get { return total > 0 ? (float)occupiedcount / (float)total : 0f; } }
				public float dirtyrate { get { return total > 0 ? (float)dirtycount / (float)total : 0f; } }
				public float cleanrate { get { return 1f - dirtyrate; } } 
			}

			public struct Room
			{
				public Entity entity;
				public HotelRoomDef def;
				public bool occupied;
				public bool dirty;
			}

			public int GetTotalOccupied()
			{
				return allcategories.Values.Sum(c=>c.occupiedcount);
			}

			public int GetTotalClean()
			{
				return allcategories.Values.Sum(c=>c.cleancount);
			}

			public int GetTotalRooms()
			{
				return allcategories.Values.Sum(c=>c.total);
			}
		}

		/// <summary>
		/// Keeps track of aggregate reservations for daily hotel managing purposes; key is <see cref="HotelRoomDef.id"/>.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("HotelResSummary: {roomdefid} : {roomsreserved} / {roomstotal}")]
		public struct HotelReservationSummary
		{
			/// <summary>
			/// Key for <see cref="HotelManager.GetReservationSummariesUnsafe"/> that retrieves total room counts in the hotel
			/// </summary>
			public const string ID_TOTALS = "TOTAL";

			public string roomdefid; //	for finding room counts
			public int roomstotal;
			public int roomsreserved;

			public float occupancyrate { get { return roomstotal != 0 ? (float) roomsreserved / (float) roomstotal : 0f; } }
		}

		void RecordGuestThoughtsAtCheckout(Entity room, Entity peep)
		{
			//	check-out times
			var entry = data.FindEntryForRoom(room);
			if (entry == null) return;

			//	evaluate the spa, room service, butler orders - if they were not fulfilled, flag them
			ReactToHeatmaps(room, peep);
			ReactToUnfilledRequests(room, peep);

			//	score them and generate the thoughts
			ScoreGuestThoughtsAndRateRoom(entry.guestthoughts, room, peep);

			//	cleanup
			entry.guestthoughts.Clear();
		}

		/// <summary>
		/// Each thought adds its configured score; the sum decides whether the stay counts as a
		/// positive rating.
		/// </summary>
		void ScoreGuestThoughtsAndRateRoom(List<PeepThought> guestthoughts, Entity room, Entity peep)
		{
			//	then add score for each thought
			//	so the more a guest shat on, the lower the room score
			var overall = 0f;
			for (int i = 0, ii = guestthoughts.Count; i < ii; i++)
			{
				var thought = guestthoughts[i];
				var score = settings.FindThoughtScore(thought);
				overall += score;

				data.allratings.AddThoughtToday(room, peep, thought, score);
			}

			// A guest with no scored thoughts gets a neutral HotelOkay entry, so the room still
			// shows a review.
			if (overall == 0f)
			{
				data.allratings.AddThoughtToday(room, peep, PeepThought.HotelOkay, 0f);
			}

			if ( overall < 0f ) {
				OneTimeHintUtil.ShowHint("hints.hotels.firstbadreview");
			}

			//	then add the score as rating
			data.allratings.AddScoreToday(overall);
			OnRatingsChanged.Invoke();
		}

		void ReactToHeatmaps(Entity room, Entity peep)
		{
			if (peep.data.peep.hotelguestid == null) return;

			var guestdef = settings.FindGuestDefById(peep.data.peep.hotelguestid);

			//	check if this guest thinks polluted air
			if (guestdef != null && guestdef.heatmapthoughts != null)
			{
				for (int i = 0, ii = guestdef.heatmapthoughts.Count; i < ii; i++)
				{
					var htd = guestdef.heatmapthoughts[i];
					htd.Evaluate(room, peep);
				}
			}
		}

		static readonly SupportTaskType[] SPECIAL_SUPPORT_TYPES =
		{
			SupportTaskType.ServiceHotelLuggage,
			SupportTaskType.ServiceHotelRoomService,
			SupportTaskType.ServiceHotelSpa,
		};

		static readonly PeepThought[] SPECIAL_SUPPORT_TYPES_THOUGHTS =
		{
			PeepThought.HotelFailedServiceHotelLuggage,
			PeepThought.HotelFailedServiceHotelRoomService,
			PeepThought.HotelFailedServiceHotelSpa,
		};

		static readonly float FAIL_VALENCE = -0.2f;
		void ReactToUnfilledRequests(Entity room, Entity peep)
		{
			//	check if this room has unanswered butler calls, room service calls, and unfulfilled spa calls
			var supportman = Game.ctx.sim.support;
			for (int i = 0; i < SPECIAL_SUPPORT_TYPES.Length; i++)
			{
				var type = SPECIAL_SUPPORT_TYPES[i];
				var waiting = supportman.IsTargetTaskWaiting(type, room.id);
				if ( waiting )
				{
					var assigned = supportman.IsTargetTaskAssigned(type, room.id);
					// Only requests waiting with no one assigned are expired and turned into a
					// failed-service thought; the three arrays pair up by index.
					if ( !assigned )
					{
						//	no hotel service bell bro- nothing is taking care of the ongoing activity
						//	so, if this thought exists as possible cause for that:
						//		1. remove unfulfilled service requests so it won't annoy the occupant anymore in the middle of the night
						//		2. guest thoughts should include this, score it high negative

						//	don't check if this room can fulfill it or not, because the caller might think room service is pending because it's away, but not.
						//	just set them to expired anyway, the null responder check before is enough.

						room.components.unit.ForceExpireAllServiceRequestsOfType(type);
						ActionLogThought.AddThought(peep, SPECIAL_SUPPORT_TYPES_THOUGHTS[i], FAIL_VALENCE);
					}
				}
			}
		}

		//	==

		public SaveLoadParams saveLoadParams { get { return SaveLoadParams.global; } }

		public Hashtable Save()
		{
			var ht = new Hashtable();
			//	at this point, we just need the data 'n that's it
			//	the hotel data can rebuild the entries on load
			//	hotelmgr itself doesn't have to contain a data source to get the stats of rooms,
			//	at least for saving purposes
			ht.Add("data", Game.serv.serializer.Serialize(data, compression: false));
			return ht;
		}

		public void Load(Hashtable data)
		{
			data.DeserializeSingleKey("data", (HotelManagerData d) => this.data = d);
		}

		public void OnBeforeSave()
		{

		}

		public void OnAfterLoad()
		{
			//	fill data._entriescache

			//	gather hotel rooms for frontdesk control
			data.OnAfterLoad();
			//	at this point, we can't assume that there will be units at this point
			//	because EntityManager gets loaded after HotelManager
			//	and we can't assume that EntityManager will get loaded before HotelManager
			//	best that we find the frontdesk reference every time we use it, but it should not be part of the data serialized/deserialized
			_frontdesks = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where(IsEntityAFrontDesk).ToList();

			//	in case the load data didn't know, then remove the rooms that doesn't exist in the game anymore
			//	this is our anti-crash insurance when reading from user data
			var roomidsdata = data.entries.Select(e=>e.roomid).ToList();
			foreach ( var roomid in roomidsdata )
			{
				var room = Game.ctx.entityman.Find(roomid);
				if (room == null || room.config.hotelroom == null)
				{
					data.RemoveEntryForRoom(roomid);
				}
			}

			//	_is it possible_ that not all hotelroom modules are booked yet, when loading old saves?
			//	so, look down first all amount of hotelroom entities compared to the list of entries
			//	if total entries is lesser than the entities, then we populate them during a later frame
			//	otherwise, proceed with booking right away

			//	plan - populate a dictionary from the entity manager - which ones are 'new' due to missing from entries, and which ones are 'old'
			//	new ones can then be added from them
			var news = new List<Entity>();

			//	get the data from the actual entity manager and ensure everything is fine
			var rooms = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where(e => e.config.hotelroom != null);
			foreach ( var room in rooms )
			{
				if (!data.HasEntryForRoom(room))
				{
					news.Add(room);
				}
			}

			// Rooms that exist without an entry are added as new Pending entries and booked on a
			// later daily cycle.
			foreach ( var room in news )
			{
				data.AddEntryForRoom(room);
			}
			//	then, anyway, can assume that the states of the rooms hasn't changed much between save/load
			//	and so the deserialized data reflects the hotel state properly

			//	after loading, refresh the overall occupancy rate
			UpdateReservationSummaries();
			OnReservationLoadingFinished.Invoke();

			OnRoomCountChanged.Invoke();
		}
	}
}
