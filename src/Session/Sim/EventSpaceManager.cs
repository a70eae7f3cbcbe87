using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Music;
using Game.AI;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Systems.Events;
using Game.UI.Session.HUD;
using Game.Util;
using MideTra.Math;
using MideTra.Util;
using Game.Session.Entities.Data;

namespace Game.Session.Sim {

	/// <summary>
	/// Owns venue state for the session: performer records, cleanup orders, attendee queues and the
	/// caches of venues, cleaning services and marquees. Everything in data is saved and loaded;
	/// the caches are rebuilt from entities.
	/// </summary>
	public class EventSpaceManager : SubManager<SimManager>, ISaveLoadProvider, ISaveLoadObserver {

		private static readonly float ATTENDEE_GATHER_TIME_HOURS = 0.5f;

		/// <summary>
		/// A cleanup order waiting for a free cleaning service. It keeps only the venue id and the
		/// work length, so the service is chosen when it is assigned.
		/// </summary>
		public struct PendingPrepOrder {
			public int eventspaceid;
			public float hours;
			public static PendingPrepOrder Make(Entity e) {
				return new PendingPrepOrder( ) { eventspaceid = e.id, hours = e.config.eventspace.setupworkhours };
			}
		}

		/// <summary>
		/// A cleanup order a service is working on. While one exists for a service id, that service
		/// counts as busy.
		/// </summary>
		public struct CurrentPrepOrder {
			public int eventspaceid;
			public int serviceid;
			public float starttime;
			public float endtime;
			public static CurrentPrepOrder Make(PendingPrepOrder pending, int sid, float now) {
				return new CurrentPrepOrder( ) {
					eventspaceid = pending.eventspaceid,
					serviceid = sid,
					starttime = now,
					endtime = now + pending.hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR
				};
			}
		}

		public class EventSpaceManagerData {
			public int eventcounter = 0;
			public List<PendingPrepOrder> preppending = new List<PendingPrepOrder>();
			public List<CurrentPrepOrder> prepcurrent = new List<CurrentPrepOrder>();
			public List<PerformerRecord> performers = new List<PerformerRecord>();
			/// <summary>
			/// Ids of guests waiting to be sent to an event. They are drained a few per minute
			/// update.
			/// </summary>
			public List<int> attstartqueue = new List<int>();
			/// <summary>
			/// Ids of attendees waiting to be sent away after an event ends. They are drained the
			/// same way as the start queue.
			/// </summary>
			public List<int> attendqueue = new List<int>();
			/// <summary>
			/// Counts how many times each performer def has performed, keyed by def id, not by
			/// event id.
			/// </summary>
			public Dictionary<string, int> performerhistory = new Dictionary<string, int>();

			public bool IsEventSpacePending(int eid) {
				return preppending.Any( order => order.eventspaceid == eid );
			}
			public bool IsEventSpaceWorkedOn(int eid) {
				return prepcurrent.Any( order => order.eventspaceid == eid );
			}
			public float FindEventSpaceWorkedOnEndTime(int eid) {
				// When no order matches, FirstOrDefault gives a default struct, so the result is 0
				// rather than an error.
				return prepcurrent.FirstOrDefault( order => order.eventspaceid == eid ).endtime;
			}
			public bool IsServiceWorking(int sid) {
				return prepcurrent.Any( order => order.serviceid == sid );
			}

			public PerformerRecord FindPerformer(int eventid) {
				return performers.Find( rec => rec.eventid == eventid );
			}
			public int FindPerformerCount(string performerid) {
				return performerhistory.FindOrDefault( performerid, 0 );
			}

			public void RemoveRecord(PerformerRecord rec) {
				int ix = FindPerformerRecordIndex( rec );
				performers.RemoveAt( ix );
			}
			private int FindPerformerRecordIndex(PerformerRecord rec) {
				for( int i = 0, n = performers.Count; i < n; ++i ) {
					if( performers[i] == rec ) { 
						return i;
					}
				}
				return -1;
			}
		}

		public EventSpaceManagerData data = new EventSpaceManagerData();

		private AlarmId _dailyRefresh;
		private List<int> _allEventSpaces = new List<int>(16);	// cache of all event spaces
		private List<int> _allPrepServices = new List<int>(16);	// cache of all event prep services
		private List<int> _marquees = new List<int>(8);			// cache of all marquees

		private const string SCRIPT_ATTEND_EVENT = "go-attend-event";
		private const string SCRIPT_CONTINUE_EVENT = "go-continue-event";
		private const string SCRIPT_LEAVE_EVENT = "go-end-event";

		private const float MARQUEE_REFRESH_HOUR = 0.11f;

		public MideTra.Util.Listeners<PerformerRecord,bool> OnPerformanceChange;

		public void Initialize(SimManager manager) {
			// The marquees are refreshed once a day so the days-until-show count in their text
			// stays current.
			_dailyRefresh = ctx.clock.ScheduleDailyAlarm( MARQUEE_REFRESH_HOUR, RefreshMarquees );
			ctx.events.AddListener( GameEventType.EntityConstructionFinish, OnConstructionFinish );
			ctx.events.AddListener( GameEventType.EntityAfterCreatedByPlayer, OnAfterEntityCreated );
			ctx.events.AddListener( GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDeleted );
			ctx.events.AddListener( GameEventType.GameStartedFinishedLoading, OnGameStarted );
			ctx.events.AddListener( GameEventType.GameStartedWithoutLoading, OnGameStarted );
			OnPerformanceChange = new Listeners<PerformerRecord, bool>();
		}

		public void Release() {
			OnPerformanceChange.Clear();
			ctx.events.RemoveListener( GameEventType.EntityConstructionFinish, OnConstructionFinish );
			ctx.events.RemoveListener( GameEventType.EntityAfterCreatedByPlayer, OnAfterEntityCreated );
			ctx.events.RemoveListener( GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDeleted );
			ctx.events.RemoveListener( GameEventType.GameStartedFinishedLoading, OnGameStarted );
			ctx.events.RemoveListener( GameEventType.GameStartedWithoutLoading, OnGameStarted );
			_allEventSpaces.Clear();
			_allPrepServices.Clear();
			_marquees.Clear();
			ctx.clock.UnscheduleDailyAlarm( ref _dailyRefresh );
		}

		private IRandom GetRng() {
			return ctx.sim.player.GetRng( "eventspaces" );
		}

		#region Updates

		/// <summary>
		/// Order matters. Expired performers are cancelled first, which can dirty venues and add
		/// cleanup orders. Then finished cleanups free their services, and only then are idle
		/// services given pending orders.
		/// </summary>
		internal void DoHourlyUpdate() {
			RefreshPerformers();
			RefreshPrepOrders();
			TryAssignIdleServices();
		}

		internal void DoMinuteUpdate() {
			ProcessAttendees();
		}

		#endregion

		#region Cache

		public List<int> GetAllEventSpacesUnsafe() {
			return _allEventSpaces;
		}

		private void OnConstructionFinish( GameEvent gev ) {
			Entity eroom = ctx.entityman.Find( gev.eid );
			if( eroom != null && eroom.config.eventspace != null ) {
				eroom.components.eventspace.SetCurrentState( EventSpaceComponent.State.Ready );
			}
			if( eroom != null && eroom.config.unit != null && eroom.config.unit.tags != null && eroom.config.unit.tags.Contains("casino") ) {
				eroom.components.unit.SaveStatsOnMoveIn();
			}
		}

		private void OnAfterEntityCreated( GameEvent gev ) {
			Entity entity = ctx.entityman.Find( gev.eid );
			if( entity == null ) { 
				return;
			}
			bool eventspace = entity.components.eventspace != null;
			bool prepservice = IsPrepService( entity );
			bool marquee = entity.components.marquee != null;
			RefreshCaches( eventspace, prepservice, marquee );
		}

		/// <summary>
		/// The entity is already gone, so only the cached id lists can tell which caches need a
		/// rebuild.
		/// </summary>
		private void OnAfterEntityDeleted( GameEvent gev ) {
			// we don't have the entity anymore (its destroyed already), so we just check the caches
			bool eventspace = _allEventSpaces.Contains( gev.eid );
			bool prepservice = _allPrepServices.Contains( gev.eid );
			bool marquee = _marquees.Contains( gev.eid ) || eventspace;	// event spaces might have a marquee in the future, we can just refresh for both
			RefreshCaches( eventspace, prepservice, marquee );
		}

		private void OnGameStarted( GameEvent gev ) {
			RefreshCaches( true, true, true );
			RefreshEventSpaces();
			if( serv.tutorial.IsAnyRunning ) {
				IRandom rng = GetRng();
				data.performers.ForEach( rec => rec.ResetNameAndCategory( rng ) );	
				// tutorial has a performer with floating names for demo, reset name here at game start so its random
			}
		}

		internal static bool IsPrepService( Entity entity ) {
			return entity.config.template == "service-hotel-eventprep";
		}

		private void RefreshCaches( bool eventspaces, bool prepservices, bool marquee ) {
			if( eventspaces ) {
				_allEventSpaces.Clear();
				_allEventSpaces.AddRange(
					ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where( e => e.enabled && e.components.eventspace != null ).Select( e => e.id )
				);
			}
			if( prepservices ) {
				_allPrepServices.Clear();
				_allPrepServices.AddRange(
					ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where( e => e.enabled && IsPrepService(e) ).Select( e => e.id )
				);
			}
			if( marquee ) {
				_marquees.Clear();
				_marquees.AddRange(
					ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.Where( e => e.enabled && e.components.marquee != null ).Select( e => e.id )
				);
				if( _marquees.Count > 0) {
					// Sorting by id gives each booked show the same marquee on every refresh.
					_marquees.Sort();
				}
				RefreshMarquees();
			}
		}

		private void RefreshMarquees() {
			EntityManager entityman = ctx.entityman;
			// This list holds only booked records. The performer list is sorted booked first, so
			// its order carries over to the marquees.
			List<PerformerRecord> booked = ctx.sim.eventspaces.data.performers.Where( p => p.isBooked ).ToList();
			if( booked == null ) {
				// no booked events, reset all
				foreach( var entityid in _marquees ) {
					Entity emarquee = entityman.Find( entityid );
					emarquee.components.marquee.Reset();
				}
				return;
			}

			// ok, set up the text and enable the marquee(s)
			int count = booked.Count;
			for( int i = 0, n = _marquees.Count; i < n; ++i ) {
				// prepping the next text
				MarqueeComponent marquee = entityman.Find( _marquees[i] ).components.marquee;
				marquee.Reset();
				// Marquee i shows booked show i. Marquees beyond the number of booked shows stay
				// reset and show nothing.
				if( i < count ) {
					PerformerRecord rec = booked[i];
					marquee.SetText( GetMarqueeText( rec ) );
					marquee.SetState( true );
				}
			}
		}

		private string GetMarqueeText(PerformerRecord rec) {
			PerformerDef def = rec.def;
			// Start hours can go past 24, because the start time adds them to the day. The marquee
			// shows only the hour of the day.
			string time = Loc.TimeFromHourOfDay( def.eventstarthour % 24 );
			// Clamped so that a show today, or one already running, reads as zero days away.
			int daysuntilevent = System.Math.Max( 0, rec.eventday - ctx.clock.currentDayNumber );
			return Loc.GetPluralized("ui.performertime.marquee", daysuntilevent, "name", rec.name.ToUpper(), "time", time );
		}

		#endregion

		#region Room Events

		internal void OnNotifiedByPerformer( Entity peep ) {
			PerformerRecord rec = FindRecordForPerformer( peep );
			Entity eroom = rec == null ? null : ctx.entityman.Find( rec.eventroom );
			if( eroom == null ) {
				return;
			}

			EventSpaceComponent.State state = eroom.components.eventspace.GetCurrentState();
			// An event that is already active is left as it is, so a repeated notification does
			// not count the performance twice.
			if( state == EventSpaceComponent.State.Active ) {
				// already started (shouldn't happen)
				return;
			}

			if( state == EventSpaceComponent.State.Ready ) {
				MakeEventSpaceActive( eroom );
				serv.audio.PlayUISFX( UIEffectType.EventStartingNow );
				serv.achievements.OnAfterEventStarted( eroom );
				RefreshMarquees();
			} else {
				Logger.Warning( "Tried to start an event in an invalid space state: " + state );
			}
		}

		public void MakeEventSpaceActive( Entity eventspace ) {
			if( eventspace == null || eventspace.components.eventspace == null ) { 
				return;
			}

			PerformerRecord rec = FindRecordForEventSpace( eventspace );
			if( rec != null ) {
				string performerid = rec.def.id;
				// History is counted when the event actually starts, not when it is booked.
				data.performerhistory.Increment( performerid, 1 );
				OnPerformanceChange.Invoke( rec, true );
			}

			eventspace.components.eventspace.SetCurrentState( EventSpaceComponent.State.Active );
		}
		
		public void MakeEventSpaceDirty( Entity eventspace ) {
			if( eventspace == null || eventspace.components.eventspace == null ) { 
				return;
			}

			PerformerRecord rec = FindRecordForEventSpace( eventspace );
			if( rec != null ) {
				OnPerformanceChange.Invoke( rec, false );
			}

			// The venue is marked dirty before its cleanup order is queued. The assignment below
			// may then hand the order straight to an idle service.
			eventspace.components.eventspace.SetCurrentState( EventSpaceComponent.State.Dirty );
			data.preppending.Add( PendingPrepOrder.Make(eventspace) );
			TryAssignIdleServices();
		}

		private void MakeEventSpaceReady( Entity eventspace ) {
			if( eventspace == null || eventspace.components.eventspace == null ) { 
				return;
			}
			eventspace.components.eventspace.SetCurrentState( EventSpaceComponent.State.Ready );
		}

		public PerformerRecord FindRecordForEventSpace( Entity eventroom ) {
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				if( data.performers[i].eventroom == eventroom.id ) {
					return data.performers[i];
				}
			}
			return null;
		}

		public PerformerRecord FindRecordForPerformer( Entity peep ) {
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				if( data.performers[i].peepid == peep.id ) {
					return data.performers[i];
				}
			}
			return null;
		}

		public PerformerRecord FindRecordForPerformerHotelRoom( Entity room ) {
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				PerformerRecord perf = data.performers[i];
				if( perf.roomid == room.id ) {
					return perf;
				}
			}
			return null;
		}

		public int FindEventSpaceForPerformer( Entity peep, bool checktime ) {
			// A negative offset moves the window start earlier: 0.5 h × -1.1 = -0.55 h. The
			// performer is accepted from 0.55 sim hours before the show.
			float startoffset = ATTENDEE_GATHER_TIME_HOURS * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR * -1.1f;	// give a little time before the start
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				PerformerRecord rec = data.performers[i];
				if( rec.peepid == peep.id ) {
					// does the current time fit, with some slack before the start?
					bool valid = !checktime || IsEventActiveNow( rec, startoffset );
					// 0 means no venue, either because the performer has no record or because the
					// time window does not fit.
					return !valid ? 0 : rec.eventroom;
				}
			}
			return 0;
		}

		public int FindEventSpaceForAttendee( Entity peep ) {
			int eid = peep.data.peep.eventstate.eventid;
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				PerformerRecord rec = data.performers[i];
				if( rec.eventid == eid ) {
					return rec.eventroom;
				}
			}
			return 0;
		}

		public bool IsEventActiveNow( PerformerRecord record, float startoffset ) {
			float now = ctx.clock.elapsedSimSeconds;
			FloatRange times = record.eventtimes;
			// eventtimes is a struct, so shifting the copy leaves the stored record unchanged.
			times.from += startoffset;
			return times.from <= now && now < times.to;
		}

		#endregion

		#region Performers

		public IEnumerable<PerformerRecord> DailyUpdatePerformersAndFindEvents() {
			DailyUpdatePerformersAndReservations();
			return data.performers.Where( rec => rec.isBooked && rec.eventday == ctx.clock.currentDayNumber );
		}

		private void DailyUpdatePerformersAndReservations() {
			GenerateNewPerformers();
			MakePerformerReservations();
		}

		internal void BookPerformerAndAssignToRoom( PerformerRecord record, Entity room, bool forcetomorrow = false ) {
			ctx.sim.player.DoAdd( record.cashcost, Reason.EventBookingExpense );
			if( record.def.tokencosts != null ) {
				foreach( var token in record.def.tokencosts ) {
					ctx.sim.player.IncrementTokens( token.token, token.GetCostRounded() );
				}
			}
			int todaynum = ctx.clock.currentDayNumber;
			// The event day is counted from today. With forcetomorrow it is today + 1, otherwise
			// today + daysinadvance.
			int dayofevent = todaynum + ( forcetomorrow ? 1 : record.def.daysinadvance );
			// Absolute sim time, e.g. day 5 with start hour 20 gives 5 days of seconds plus 20
			// hours of seconds.
			float start = dayofevent * GameClock.SIM_SECONDS_PER_CALENDAR_DAY + record.def.eventstarthour * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			float length = record.def.eventlengthhours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

			record.state = PerformerRecord.State.Booked;
			record.eventroom = room.id;
			record.eventday = dayofevent;
			record.eventtimes = new FloatRange() { from = start, to = start + length };
			// Re-sorting moves the booked record ahead of waiting ones, which the marquee order
			// relies on.
			SortPerformers();
			RefreshMarquees();
		}

		public void GetRoomAssignmentState( Entity room, out bool isAssigned, out bool isReadyToAssign ) {
			bool isvalid = room.enabled && room.components.eventspace != null && !room.components.placement.NeedsToBeBuilt();

			isAssigned = isvalid && FindRecordForEventSpace( room ) != null;
			// Only an enabled, built venue with no show booked and in the Ready state (cleaned)
			// can take a new booking.
			isReadyToAssign = isvalid && !isAssigned && room.components.eventspace.GetCurrentState() == EventSpaceComponent.State.Ready;
		}

		public bool IsEventSpaceReadyToAssign( Entity room ) {
			bool _, result;
			GetRoomAssignmentState( room, out _, out result );
			return result;
		}

		internal void DebugBookAllEventSpaces() {
			GenerateNewPerformers( 3 );	// 3 event performers for each space -- probably no space has more than that...
			foreach( var rid in _allEventSpaces ) {
				Entity room = ctx.entityman.Find( rid );
				if( room == null ) {
					continue;
				}
				if( room.components.eventspace.GetCurrentState() != EventSpaceComponent.State.Ready ) {
					continue;
				}
				if( FindRecordForEventSpace(room) != null ) {
					continue;
				}
				PerformerRecord performer = DebugFindPerformer( room );
				if( performer == null ) {
					continue;
				}
				BookPerformerAndAssignToRoom( performer, room, forcetomorrow: true );
				// Extending the end by 12 hours makes the record stay booked for a longer part of
				// the test day.
				performer.eventtimes.to += 12f * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR; // debug make it an all day event
			}
			RefreshMarquees();
		}

		private PerformerRecord DebugFindPerformer( Entity room ) {
			string template = room.config.template;
			for( int i = data.performers.Count - 1; i >= 0; --i ) {
				if( data.performers[i].def.eventspaces.Contains( template ) ) {
					return data.performers[i];
				}
			}
			return null;
		}

		private void SortPerformers() {
			data.performers.Sort( PerformerRecord.SortByBookedThenCashCost );
		}

		// expire old performers that have been waiting too long for a booking or that already finished
		static List<PerformerRecord> tmp_done = new List<PerformerRecord>(16);
		private void RefreshPerformers() {
			tmp_done.Clear();
			float now = ctx.clock.elapsedSimSeconds;
			foreach( var performer in data.performers ) {
				// A record expires either because its booking wait ran out or because its event
				// finished. Either way it is cancelled.
				bool expired_waiting = performer.isWaiting && now >= performer.waitexpiration;
				bool expired_booked = performer.isBooked && now >= performer.eventtimes.to;
				if( expired_waiting || expired_booked ) {
					tmp_done.Add( performer );
				}
			}
			if( tmp_done.Count > 0 ) {
				// Cancelling happens outside the foreach, because CancelPerformer removes records
				// from data.performers.
				while( tmp_done.Count > 0 ) {
					PerformerRecord performer = tmp_done.RemoveLast();
					CancelPerformer( performer );
				}
				SortPerformers();
				RefreshMarquees();
			}
		}

		public void CancelPerformer( PerformerRecord rec ) {
			float now = ctx.clock.elapsedSimSeconds;
			Entity peep = ctx.entityman.Find( rec.eventroom );
			// Attendees exist to release only after they were notified. Before that, cancelling
			// just drops the record.
			bool wasbookedandnotified = rec.isBooked && rec.attendeesnotified;
			// The venue state is read only for notified bookings, and only an active event leaves
			// the venue to be cleaned.
			bool haseventstarted = wasbookedandnotified && peep.components.eventspace.GetCurrentState() == EventSpaceComponent.State.Active;
			if( wasbookedandnotified ) {
				QueueUpReleaseAttendees( rec.eventid );
			}
			if( haseventstarted ) {
				DirtySpaceAfterEvent( rec );
				serv.audio.PlayUISFX( UIEffectType.EventReminder );
			}
			data.RemoveRecord( rec );
			if( wasbookedandnotified ) {
				// The peep is interrupted after its record is removed, so lookups by this
				// performer find nothing from then on.
				ctx.sim.peeps.InterruptPeep( rec.peepid );
			}
			RefreshMarquees();
		}

		private void DirtySpaceAfterEvent( PerformerRecord rec ) {
			Entity eroom = ctx.entityman.Find( rec.eventroom );
			if( eroom == null ) {
				// cleaning of an already destroyed event space, shouldn't happen
				return;
			}
			EventSpaceComponent.State state = eroom.components.eventspace.GetCurrentState();
			if( state != EventSpaceComponent.State.Active ) {
				// shouldn't happen
				Logger.Warning( "Unexpected event space state on finish: " + state );
				return;
			}
			MakeEventSpaceDirty( eroom );
		}

		private void RefreshEventSpaces() {
			foreach( var rid in _allEventSpaces ) {
				Entity room = ctx.entityman.Find( rid );
				if( room != null && room.components.eventspace != null ) {
					room.components.eventspace.ForceRefresh();	// to update status if loaded
				}
			}
		}

		private void GenerateNewPerformers(int debugmin = 0) {
			List<PerformerDef> performers = serv.globals.settings.hotels.eventperformers;
			for( int i = 0, n = performers.Count; i < n; ++i ) {
				PerformerDef def = performers[i];
				// A fractional refill rate gives whole performers plus a chance at one more. For
				// example, 2.3 adds two and a third with 30% odds. debugmin is added on top.
				float newperf = def.dailyrefill.Evaluate() + debugmin;
				while( newperf >= 1 ) {
					newperf -= 1;
					GenerateNewPerformer( def );
				}
				if( newperf > 0 ) {
					float rv = GetRng().GenerateFloat();
					if( rv < newperf ) {
						GenerateNewPerformer( def );
					}
				}
			}
			SortPerformers();
		}

		private void GenerateNewPerformer(PerformerDef def) {
			IRandom rng = GetRng();
			PerformerDef.PerformerType type = rng.PickElement( def.performers );
			int eid = GenerateNewEventId();
			PerformerRecord rec = PerformerRecord.Generate( eid, def, type, rng );
			data.performers.Add( rec );
		}

		private int GenerateNewEventId() {
			// Ids wrap so they stay below 10000. After 9999 the counter returns to 0.
			data.eventcounter = ( data.eventcounter + 1 ) % 10000;
			return data.eventcounter;
		}

		private void MakePerformerReservations() {
			// loop all performers that requested a hotel room today, try to reschedule an existing reservation
			int todaynum = ctx.clock.currentDayNumber;
			for( int i = 0; i < data.performers.Count; ++i ) {
				PerformerRecord rec = data.performers[i];
				// Rooms are reserved on the event day itself, for booked shows only.
				if( rec.isBooked && rec.eventday == todaynum ) {
					TryAssignRoomReservation( rec );
					if( !data.performers.Contains( rec ) ) {
						--i;	// record was cancelled and removed
					}
				}
			}
		}

		private void TryAssignRoomReservation( PerformerRecord performer ) {
			Entity room;
			bool preferred;
			FindPerformerHotelRoom( performer.def, out room, out preferred );
			string name = performer.name;
			if( room == null ) {
				// no items available (player got unlucky)
				string template = performer.gender == Gender.M ? "ui.performerticker.roommissing.m" : "ui.performerticker.roommissing.f";
				ctx.hud.tickers.Add( new TickerEntryText( Loc.Get( template, "name", name ), 30 ) );
				// Without a room the show cannot go ahead, so the booking is cancelled and the
				// player is shown a ticker message.
				CancelPerformer( performer );
			} else {
				ctx.sim.hotel.ReassignReservationToPerformer( performer, room );
				performer.roomid = room.id;
				if( !preferred ) { 
					// they could not find their preferred room, so we work with any of their alternates
					string template = performer.gender == Gender.M ? "ui.performerticker.roomnotideal.m" : "ui.performerticker.roomnotideal.f";
					ctx.hud.tickers.Add( new TickerEntryText( Loc.Get( template, "name", name ), 30 ) );
				}
			}
		}


		public static void FindPerformerHotelRoom( PerformerDef performer, out Entity room, out bool preferred ) {
			preferred = true;
			var templates = performer.roomtemplates;
			// Room templates are tried in order of preference. Any room tagged "hotel-room" is the
			// fallback, and using it sets preferred to false.
			for( int i = 0, n = templates.Count; i < n; ++i ) {
				room = FindPerformerRoomByTemplate( templates[i] );
				if( room != null ) {
					return;
				}
			}
			preferred = false;
			room = FindPerformerRoomByTemplate( null );
		}

		private static Entity FindPerformerRoomByTemplate( string template = null ) {
			var rooms = template == null 
						 ? ctx.entityman.GetCachedUnitsByTagUnsafe( "hotel-room" )
						 : ctx.entityman.GetCachedEntitiesByTemplateUnsafe( template ); 
			return rooms?.Where( IsAvailableForPerformer ).FirstOrDefault();
		}

		private static bool IsAvailableForPerformer( Entity room ) {
			var entry = ctx.sim.hotel.GetRoomReservationUnsafe( room );
			if( entry == null ) {
				return false;
			}
			// A room with no reservation is free to use.
			if( !entry.hasReservation ) {
				// only unreserved rooms allowed for performers
				return true;
			}

			// room is reserved, we can swap guest IF the guest is not a performer
			HotelGuestDef def = entry.FindGuestDef();
			// A regular guest's reservation can be taken over, but a room held by another
			// performer never can.
			return def != null && !def.performer;
		}

		#endregion

		#region Attendees

		private void ProcessAttendees() {
			int todaynum = ctx.clock.currentDayNumber;
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				PerformerRecord rec = data.performers[i];
				// attendeesnotified makes sure each event gathers its attendees only once.
				if( !rec.isBooked || rec.eventday != todaynum || rec.attendeesnotified ) {
					continue;	// not booked, wrong day or already handled
				}

				float gatheringtime = rec.eventtimes.from - ctx.clock.elapsedSimSeconds;
				float minutestostart = ATTENDEE_GATHER_TIME_HOURS * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
				// Gathering starts once less than half an hour is left. It also starts if the
				// start time has already passed, because the remaining time is then negative.
				if( gatheringtime < minutestostart ) {
					ProcessAttendeesForUpcomingEvent( rec );
				}
			}

			// move any approval wait listed attendees
			if( data.attstartqueue.Count > 0 ) {
				ProcessCallingAttendees();
			}

			// move any wait listed attendees after the event
			if( data.attendqueue.Count > 0 ) {
				ProcessReleasingAttendees();
			}
		}

		private void ProcessAttendeesForUpcomingEvent( PerformerRecord rec ) {
			Entity eperformer = ctx.entityman.Find( rec.peepid );
			if( eperformer != null ) {
				// Aborting the performer's current script lets it pick up the event task next.
				eperformer.components.script.Abort(true);	// should have peep take the event in this case
			}
			int hotelattendees = QueueUpNotifyHotelAttendees( rec );
			// Visitors fill whatever the hotel guests do not cover, e.g. 10 wanted and 4 guests
			// gives 6 visitors. If the guests already cover it, no visitors are added.
			int requestcount = rec.eventattendees - hotelattendees;
			if( requestcount > 0 ) {
				GenerateVisitorAttendees( rec, requestcount );
			}
		}

		private void GenerateVisitorAttendees( PerformerRecord rec, int count ) {
			IRandom rng = GetRng();
			// we add visitors to fill up the requested attendees
			for( int i = 0; i < count; ++i ) {
				string template = rng.PickElement( rec.def.visitors );
				VisitorSpawnRequest request = new VisitorSpawnRequest( rec.eventroom, template, rec.eventid );
				bool ok = ctx.sim.spawners.RequestVisitor( request );
				// When the spawner refuses, the event keeps fewer attendees than requested.
				if( !ok ) {
					// no more available - events that need more visitors than are available on the map are just stuck
					break;
				}
			}
		}

		private IEnumerable<int> FindEventAttendees( int eventid ) {
			return ctx.entityman.GetCachedPeepEntitiesUnsafe().Where( e => e.data.peep.eventstate.eventid == eventid ).Select( e => e.id );
		}

		private int QueueUpNotifyHotelAttendees( PerformerRecord rec ) {
			// notify any already existing hotel guests
			rec.attendeesnotified = true;
			int preexisting = data.attstartqueue.Count;
			data.attstartqueue.AddRange( FindEventAttendees( rec.eventid ) );
			// Returns only the number of guests added by this call, so other events already in the
			// queue are not counted.
			return data.attstartqueue.Count - preexisting;
			// visitors will notify themselves when they arrive
		}

		private void QueueUpReleaseAttendees( int eventid ) {
			data.attendqueue.AddRange( FindEventAttendees( eventid ) );
		}

		private void ProcessCallingAttendees() {
			// we do this incrementally to avoid frame hitching
			List<int> queue = data.attstartqueue;
			IRandom rng = GetRng();
			// At most 3 peeps per minute update. The pick is random, and swap-removal does not
			// keep the queue order.
			for( int c = 3, i = 0; i < c && queue.Count > 0; ++i ) {
				int index = rng.Generate( 0, queue.Count );
				int eid = queue.SwapRemoveAt( index );
				Entity peep = ctx.entityman.Find( eid );
				if( peep != null ) {
					// abort whatever they're doing here (usually wander)
					peep.components.script.Abort(true);
					// Both scripts are queued: first the peep goes to the event, then it stays
					// there.
					peep.components.script.AddScript( ctx.schedule.CreateTaskScript( peep, SCRIPT_ATTEND_EVENT ) );
					peep.components.script.AddScript( ctx.schedule.CreateTaskScript( peep, SCRIPT_CONTINUE_EVENT ) );
				}
			}
		}

		private void ProcessReleasingAttendees() {
			List<int> queue = data.attendqueue;
			IRandom rng = GetRng();
			for( int c = 3, i = 0; i < c && queue.Count > 0; ++i ) {
				int index = rng.Generate( 0, queue.Count );
				int eid = queue.SwapRemoveAt( index );
				Entity peep = ctx.entityman.Find( eid );
				if( peep != null ) {
					bool isvisitor = ScheduleManager.IsVisitor(peep);
					if( isvisitor ) {
						// Stopping the visitor's current script sends it down its normal leaving
						// path. Hotel guests get an explicit leave task instead.
						peep.components.script.queue.StopCurrentScript( true );	// will then leave
					} else {
						peep.components.script.Abort(true);
						peep.components.script.AddScript( ctx.schedule.CreateTaskScript( peep, SCRIPT_LEAVE_EVENT ) );
					}
				}
			}
		}

		private void ProcessPerformersAndAttendeesAfterLoading() {
			// if performer is working on it, abort what they are doing
			for( int i = 0, n = data.performers.Count; i < n; ++i ) {
				PerformerRecord rec = data.performers[i];
				// peepid 0 means no performer peep is linked to the record.
				if( rec.isBooked && rec.peepid != 0 ) {
					Entity peep = ctx.entityman.Find( rec.peepid );
					if( peep != null ) {
						peep.components.script.Abort(true);		// they'll take it from there
					}
				}
			}
			// make sure any peeps with a toast in their hand go to the event
			var peeps = ctx.entityman.GetCachedPeepEntitiesUnsafe();
			// Peeps flagged as at an event are sent back to it, because the script they had at
			// save time is not resumed.
			foreach( Entity peep in peeps.Where( e => e.data.peep.eventstate.atevent ) ) {
				// toasting attendee is still at the event but not in stand-by state, abort and go back
				peep.components.script.Abort(true);
				peep.components.script.AddScript( ctx.schedule.CreateTaskScript( peep, SCRIPT_CONTINUE_EVENT ) );
			}
			// make sure marquees are setup
			RefreshMarquees();
		}

		#endregion

		#region Event Space Cleaning

		static List<int> tmp_ids = new List<int>(16);

		public int FindAssignedPrepSpaceForWorker( Entity peep ) {
			int sid = peep.data.peep.workid;
			return FindAssignedPrepSpaceForService( sid );
		}

		public int FindAssignedPrepSpaceForService( int serviceid ) {
			return data.prepcurrent.Where(order => order.serviceid == serviceid ).Select( order => order.eventspaceid ).FirstOrDefault();
		}

		private void TryAssignIdleServices() {
			// Nothing to do unless there is pending work and at least one service exists.
			if( data.preppending.Count == 0 || _allPrepServices.Count == 0 ) {
				return;
			}

			// find all idle services and assign the now or later
			tmp_ids.Clear();
			tmp_ids.AddRange( _allPrepServices.Where( sid => !data.IsServiceWorking( sid ) ) );
			if( tmp_ids.Count == 0 ) {
				return;	// all busy
			}

			tmp_ids.Shuffle( GetRng() );	// so its not always the same service catching work

			// assign prep orders to any idle service
			while( tmp_ids.Count > 0 && data.preppending.Count > 0 ) {
				int sid = tmp_ids.RemoveLast();
				PendingPrepOrder pending = data.preppending[0];
				data.preppending.RemoveAt(0);
				data.prepcurrent.Add( CurrentPrepOrder.Make( pending, sid, ctx.clock.elapsedSimSeconds ) );
			}
			tmp_ids.Clear();
		}
		
		private void RefreshPrepOrders() {
			// check if any services have finished with their orders (just in time check)
			for( int i = data.prepcurrent.Count - 1; i >= 0; --i ) {
				CurrentPrepOrder current = data.prepcurrent[i];
				if( ShouldPrepBeFinished( current ) ) {
					// cleaned and reinstated
					MakeEventSpaceReady( ctx.entityman.Find( current.eventspaceid ) );
					data.prepcurrent.RemoveAt( i );
				}
			}
		}

		private bool ShouldPrepBeFinished( CurrentPrepOrder current ) {
			// returns true if the prep task should be considered finished
			if( !_allEventSpaces.Contains( current.eventspaceid ) || !_allPrepServices.Contains( current.serviceid ) ) {
				return true; // eventspace or prep service has been destroyed, free up the busy service or space
			}
			if( current.endtime > ctx.clock.elapsedSimSeconds ) {
				return false; // task still busy
			}
			Entity eservice = ctx.entityman.Find( current.serviceid );
			// An overdue order is finished only while the service is open. Until then the service
			// stays busy and the venue stays dirty.
			if( !eservice.components.workplace.IsDuringBusinessHoursNow() ) {
				return false; // stop work if the service destination is not open anymore
			}
			return true;	// all done, or abort			
		}

		#endregion

		#region Save / Load

		public Hashtable Save() {
			Hashtable data = new Hashtable();
			// Only the data object is serialized. The caches and the alarm are rebuilt when the
			// game starts.
			data.Add( "data", serv.serializer.Serialize( this.data, false ) );
			return data;
		}

		public void Load( Hashtable data ) {
			data.DeserializeSingleKey<EventSpaceManagerData>( "data", d => this.data = d );
		}

		public void OnBeforeSave() {
		}

		public void OnAfterLoad() {
			ProcessPerformersAndAttendeesAfterLoading();
		}

		#endregion

	}

}
