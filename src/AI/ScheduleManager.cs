using System;
using System.Collections.Generic;
using Game.Session;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems;
using Game.Util;
using MideTra;
using MideTra.AI;
using MideTra.Math;
using UnityEngine;

namespace Game.AI
{

	public class ScheduleManager: BaseManager
	{
		private struct TaskContext
		{
			public Entity entity;
			public string taskname;

			public static TaskContext Make(Entity entity, string taskname)
			{
				return new TaskContext() { entity = entity, taskname = taskname };
			}
		}

		private struct FindTargetResult
		{
			public Entity target;
			public GameScript onfail;
		}

		public bool debug = false;
		private static readonly Dictionary<string, Func<TaskContext, GameScript>> s_gens;

		public ScheduleManager():base() {
		}

		public override List<Type> GetManagerDependencies()
		{
			List<Type> dependencies = new List<Type>();
			dependencies.Add(typeof(GameClock));
			dependencies.Add(typeof(EntityManager));
			dependencies.Add(typeof(BoardManager));
			return dependencies;
		}

		public static ScheduleSettings settings
		{ get { return serv.globals.settings.schedules; } }

		public override void Initialize(SessionContext ctx)
		{
			base.Initialize(ctx);
		}

		public override void Release()
		{
			base.Release();
		}

		/// <summary>
		/// Null scripts are skipped with a warning. The output can therefore hold fewer entries
		/// than tasks, and the scripts stay in task order.
		/// </summary>
		public void CreateScriptsInto(Entity peep, List<string> tasks, List<GameScript> output)
		{
			for (int i = 0, n = tasks.Count; i < n; ++i)
			{
				var script = CreateTaskScript(peep, tasks[i]);
				if (script == null) {
					Logger.Warning("Null task script: "+tasks[i]);
				} else {
					output.Add(script);
				}
			}
		}

		/// <summary>
		/// Returns null, after logging, when no generator is registered for the task or when the
		/// generator itself yields null.
		/// </summary>
		public GameScript CreateTaskScript(Entity peep, string task)
		{
			var gen = DictionaryUtil.FindOrNull(s_gens, task);
			if (gen == null)
			{
				Logger.Error("Missing implementation for task: " + task);
				return null;
			}

			var taskctx = TaskContext.Make(peep, task);
			var script = gen(taskctx);

			return script;
		}

		private static List<MideTra.AI.Action> MakeActionList()
		{
			return new List<MideTra.AI.Action>();
		}

		/// <summary>
		/// Each call clones the definition's actions, so instances don't share action state. A poi
		/// of 0 means the script has no target entity.
		/// </summary>
		public static GameScript MakeScriptInstance(string name, string task, int poi = 0)
		{
			var definition = settings.FindScriptDefinition(name);
			if (definition == null)
			{
				Logger.Error("Can't find script named: " + name);
				return null;
			}

			var instance = GameActionUtil.CloneActions(definition.actions);
			var ctx = GameScriptContext.Make(poi);
			return new GameScript(name, task, instance, ctx);
		}

		/// <summary>
		/// Hidden peeps count as outside the building. So do peeps whose cell is missing or has no
		/// floor.
		/// </summary>
		static private bool InBuilding(Entity entity)
		{
			// The visibility check comes first, so the grid lookup is skipped for peeps who are
			// hidden.
			if (!entity.components.sprite.IsVisible)
				return false;

			var cell = Game.ctx.board.grid.FindGridCellOrNull(entity);
			return cell != null && cell.hasFloor;
		}

		static public bool IsVisitor(Entity entity)
		{
			return entity.components.peep != null && entity.components.peep.FindPeepType() == PeepType.Visitor;
		}

		/// <summary>
		/// This returns false when the entity has no grid cell, so GoToUnit then chooses the
		/// walking script.
		/// </summary>
		static private bool AtUnit(Entity entity, int unitid)
		{
			var cell = Game.ctx.board.grid.FindGridCellOrNull(entity);
			return cell != null && cell.unitId == unitid;
		}

		static private GameScript GoSleepAtHome(TaskContext ctx)
		{
			var peep = ctx.entity;
			var peepdata = peep.data.peep;
			if (!peepdata.HasHomeHere) {
				return GoOffsite(ctx, "script-exit-and-sleep-offsite", "script-pause-offsite");
			}

			return GoToUnit(ctx, peepdata.homeid, "script-go-home-onsite", "script-rest-at-home");
		}

		static private GameScript GoPutterAtHome(TaskContext ctx)
		{
			var peep = ctx.entity;
			var peepdata = peep.data.peep;
			if (!peepdata.HasHomeHere) {
				return GoOffsite(ctx, "script-exit-and-sleep-offsite", "script-pause-offsite");
			}
			else
			{
				return MakeScriptInstance("script-putter-at-home", ctx.taskname);
			}
		}

		/// <summary>
		/// Peeps with no home here, for example hotel guests without a room, end their visit
		/// instead.
		/// </summary>
		static private GameScript GoPutterAtHotelRoom(TaskContext ctx)
		{
			var peepdata = ctx.entity.data.peep;
			if (!peepdata.HasHomeHere) {
				return MakeScriptInstance("script-go-end-visit", ctx.taskname);
			}
			else
			{
				return MakeScriptInstance("script-putter-at-hotel-room", ctx.taskname);
			}
		}

		static private GameScript GoWorkAtWorkstation(TaskContext ctx)
		{
			var peep = ctx.entity;
			var peepdata = peep.data.peep;
			if (!peepdata.HasWorkHere) {
				return GoOffsite(ctx, "script-exit-and-work-offsite", "script-pause-offsite");
			}

			return GoToUnit(ctx, peepdata.workid, "script-go-to-workstation-onsite", "script-do-work-at-workstation");
		}

		static private GameScript GoWorkTasks(TaskContext ctx)
		{
			var peep = ctx.entity;
			var peepdata = peep.data.peep;
			// Without a work unit here, the peep follows the workstation path, which sends them
			// offsite.
			if (!peepdata.HasWorkHere)
			{
				return GoWorkAtWorkstation(ctx);
			}

			var tasktypes = peep.config.peep.tasktypes;
			if (tasktypes == null) {
				Logger.Error("This peep type doesn't support any tasks, shouldn't be in their schedule: " + peep.GetUniqueName());
				return GoWorkAtWorkstation(ctx);
			}

			// Support tasks are only handed out to peeps who are inside the building. Anyone else
			// falls back to the workstation or offsite flow.
			if (!InBuilding(ctx.entity)) {
				// support tasks don't supply needs - should we run them offsite anyway?
				return GoWorkAtWorkstation(ctx);
			}

			// The assigned-task check runs first. AssignWaitingTask is only reached when nothing
			// is already assigned, so a peep who has a task is never given a second one.
			var hasTask = Game.ctx.sim.support.HasAssignedTask(peep.id) || Game.ctx.sim.support.AssignWaitingTask(tasktypes, peep.id);
			if (hasTask){
				return MakeScriptInstance("script-do-task-at-location", ctx.taskname);
			}
			else {
				return GoToUnit(ctx, peepdata.workid, "script-go-to-workstation-servicewalker", "script-do-work-at-workstation");
			}
		}

		static private GameScript GoStayOffsite(TaskContext ctx)
		{
			return GoOffsite(ctx, "script-exit-and-stay-offsite", "script-pause-offsite");
		}

		static private GameScript GoStayOffsite1H(TaskContext ctx)
		{
			return GoOffsite(ctx, "script-exit-offsite-for-1h", "script-pause-offsite");
		}

		static private GameScript GoStayOffsite2H(TaskContext ctx)
		{
			return GoOffsite(ctx, "script-exit-offsite-for-2h", "script-pause-offsite");
		}

		/// <summary>
		/// Unknown task names are logged and fall back to the takeaway script, so a restaurant task
		/// always gets some script.
		/// </summary>
		static private string GetRestaurantScript(string task)
		{
			switch (task)
			{
				case "go-get-coffee": 
				case "go-get-breakfast":
					return "script-go-to-takeaway-restaurant";
				case "go-get-lunch":
				case "go-get-dinner":
				case "go-get-drink":
				case "go-visit-restaurant-afterevent":
				case "go-visit-pub-afterevent":
					return "script-go-to-sit-down-restaurant";
				default:
					Logger.Error("Don't know which restaurant script to use with task name " + task);
					return "script-go-to-takeaway-restaurant";
			}
		}

		static private GameScript GoToRestaurant(TaskContext ctx)
		{
			return GoToRestaurantHelper(ctx, "fail-find-restaurant");
		}

		static private GameScript GoToRestaurantAfterEvent(TaskContext ctx)
		{
			return GoToRestaurantHelper(ctx, "fail-quietly");
		}

		static private GameScript GoToRestaurantHelper(TaskContext ctx, string failscript)
		{
			var result = FindTargetHelper(ctx, failscript);
			if (result.target == null)
			{
				return result.onfail;
			}

			var poi = result.target.id;
			var script = GetRestaurantScript(ctx.taskname);
			return MakeScriptInstance(script, ctx.taskname, poi);
		}

		/// <summary>
		/// Exactly one of target or onfail is set in the result. onfail can still be null if the
		/// named script definition is missing.
		/// </summary>
		static private FindTargetResult FindTargetHelper(TaskContext ctx, string failscript)
		{
			var peep = ctx.entity;
			// A peep who is outside the building and is not a visitor cannot reach any venue, so
			// they pause offsite. Visitors still search even when they are not in the building.
			if (!InBuilding(peep) && !IsVisitor(peep)) {
				var offsiteResult = new FindTargetResult();
				offsiteResult.onfail = MakeScriptInstance("script-pause-offsite", ctx.taskname);
				return offsiteResult;
			}

			var memory = ctx.taskname;
			// This check must come before the search, so that a recent failure suppresses repeated
			// searches for the same task.
			if (HasMemory(peep, memory, true))
			{
				var pauseResult = new FindTargetResult();
				pauseResult.onfail = MakeScriptInstance("script-pause-onsite", ctx.taskname);
				return pauseResult;
			}

			var target = FindUsingFavorites(peep, ctx.taskname, true);
			if (target == null) {
				// A failed search is remembered for 3 calendar hours under the task name. During
				// that time, HasMemory above short-circuits further searches into a pause onsite,
				// without scanning units again.
				SetMemory(peep, memory, true, 3);

				var failResult = new FindTargetResult();
				failResult.onfail = MakeScriptInstance(failscript, ctx.taskname);
				return failResult;
			}

			var successResult = new FindTargetResult();
			successResult.target = target;
			return successResult;
		}

		static private GameScript GoVisitRetail(TaskContext ctx)
		{
			// A preset visitid bypasses the search. A value of 0 means no preset, so a venue is
			// searched for and a failure is silent.
			int poi = ctx.entity.data.peep.visitid;
			if (poi == 0) {
				var result = FindTargetHelper(ctx, "fail-quietly");
				if (result.target == null)
				{
					return result.onfail;
				}
				poi = result.target.id;
			}
			return MakeScriptInstance("script-go-visit-retail", ctx.taskname, poi);
		}

		static private GameScript GoGetVending(TaskContext ctx)
		{
			var vending = Game.ctx.sim.biz.FindVendingMachine(ctx.entity);
			var poi = vending == null ? 0 : vending.id;
			if (poi != 0) {
				return MakeScriptInstance("script-go-to-vending", ctx.taskname, poi);
			}
			else {
				return MakeScriptInstance("fail-go-to-vending", ctx.taskname);
			}
		}

		static private GameScript GoHotelCheckIn(TaskContext ctx)
		{
			return GoHotelHelper(ctx, "script-go-hotel-checkin");
		}

		static private GameScript GoHotelCheckOut(TaskContext ctx)
		{
			return GoHotelHelper(ctx, "script-go-hotel-maybe-checkout");
		}

		static private GameScript GoHotelHelper(TaskContext ctx, string defaultScript)
		{
			var poi = Game.ctx.sim.hotel.GetFrontDeskOrNull();
			var poiid = poi == null ? 0 : poi.id;
			if (poiid != 0) {
				return MakeScriptInstance(defaultScript, ctx.taskname, poiid);
			}
			else {
				return MakeScriptInstance("fail-go-poi", ctx.taskname);
			}
		}

		static private GameScript GoVisitCasinoAfterEvent(TaskContext ctx)
		{
			return GoVisitPOIAfterEvent(ctx, "script-go-visit-casino");
		}

		static private GameScript GoVisitRetailAfterEvent(TaskContext ctx)
		{
			return GoVisitPOIAfterEvent(ctx, "script-go-visit-retail");
		}

		static private GameScript GoVisitPOIAfterEvent(TaskContext ctx, string script)
		{
			var result = FindTargetHelper(ctx, "fail-quietly");
			if (result.target == null)
			{
				return result.onfail;
			}
			return MakeScriptInstance(script, ctx.taskname, result.target.id);
		}

		static private GameScript GoPrepEventSpace(TaskContext ctx) {
			int eventspace = Game.ctx.sim.eventspaces.FindAssignedPrepSpaceForWorker(ctx.entity);
			if (eventspace != 0) {
				return MakeScriptInstance("script-go-prep-eventspace", ctx.taskname, eventspace);
			}
			else {
				return GoToUnit(ctx, ctx.entity.data.peep.workid, "script-go-to-workstation-onsite", "script-do-work-at-workstation");
			}
		}

		static private GameScript GoPerformOrPutterInHotelRoom(TaskContext ctx)
		{
			int eventspace = Game.ctx.sim.eventspaces.FindEventSpaceForPerformer(ctx.entity, true);
			if (eventspace != 0) {
				return MakeScriptInstance("script-go-perform-at-eventspace", ctx.taskname, eventspace);
			}
			else {
				return GoPutterAtHotelRoom(ctx);
			}
		}

		static private GameScript GoAttendEvent(TaskContext ctx) {
			int eventspace = Game.ctx.sim.eventspaces.FindEventSpaceForAttendee(ctx.entity);
			if (eventspace != 0) {
				return MakeScriptInstance("script-go-attend-event", ctx.taskname, eventspace);
			}
			else {
				return GoPutterAtHotelRoom(ctx);
			}
		}

		static private GameScript GoContinueEvent(TaskContext ctx) {
			return MakeScriptInstance("script-go-continue-event", ctx.taskname);
		}

		static private GameScript GoEndEvent(TaskContext ctx) {
			return MakeScriptInstance("script-go-end-event", ctx.taskname);
		}

		static private GameScript GoVisitTarget(TaskContext ctx)
		{
			return GoVisitTargetHelper(ctx, "script-go-visit-target");
		}

		static private GameScript GoVisitCivic(TaskContext ctx)
		{
			return GoVisitTargetHelper(ctx, "script-go-visit-civic");
		}

		static private GameScript GoVisitCasino(TaskContext ctx)
		{
			return GoVisitTargetHelper(ctx, "script-go-visit-casino");
		}

		static private GameScript GoVisitTargetHelper(TaskContext ctx, string visitscript)
		{
			var peep = ctx.entity;

			// A visitid of 0 means the visit has no target. A visitid whose entity no longer
			// exists gives the fail-go-poi script instead.
			if (peep.data.peep.visitid == 0) {
				// this particular visit failed
				return MakeScriptInstance("fail-quietly", ctx.taskname);
			}

			var target = Game.ctx.entityman.Find(peep.data.peep.visitid);

			if (target != null)
			{
				var poi = target.id;
				return MakeScriptInstance(visitscript, ctx.taskname, poi);
			}
			else {
				return MakeScriptInstance("fail-go-poi", ctx.taskname);
			}
		}

		static private GameScript GoEndVisit(TaskContext ctx)
		{
			return MakeScriptInstance("script-go-end-visit", ctx.taskname);
		}

		static private GameScript GoOffsite(TaskContext ctx, string gooffsite, string stayoffsite)
		{
			var peep = ctx.entity;
			// A peep already outside the building gets the stay script rather than the exit
			// script.
			var script = InBuilding(peep) ? gooffsite : stayoffsite;
			return MakeScriptInstance(script, ctx.taskname);
		}

		static private GameScript GoToUnit(TaskContext ctx, int unitid, string goscript, string stayscript)
		{
			var peep = ctx.entity;

			var atwork = AtUnit(peep, unitid);
			var script = atwork ? stayscript : goscript;
			return MakeScriptInstance(script, ctx.taskname);
		}

		static private void SetMemory(Entity entity, string memory, bool value, float hours)
		{
			// The hours are converted to sim seconds. For example, 3 hours becomes 3 *
			// SIM_SECONDS_PER_CALENDAR_HOUR seconds, added to the current elapsed time to give the
			// expiry.
			float elapsedHours = hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
			float successTime = Game.ctx.clock.elapsedSimSeconds + elapsedHours;
			entity.data.peep.memory.AddMemory(successTime, memory, value);
		}

		static private bool HasMemory(Entity entity, string memory, bool expected)
		{
			return entity.data.peep.memory.HasMemory(memory, expected);
		}

		public static Entity FindUsingFavorites(Entity peep, string task, bool onlyopen)
		{
			var taskdefs = settings.FindTaskDefaults(task);
			if (taskdefs == null || taskdefs.tags == null)
			{
				Logger.Warning("Missing tags for task " + task + " - it can never be satisfied!");
				return null;
			}

			int favoriteid = peep.components.peep.FindCurrentFavoriteForTask(task);

			var updated = UpdateScores(peep, taskdefs.tags, favoriteid, onlyopen);
			// UpdateScores fills the shared tmp_entities and tmp_weights lists in step with each
			// other, and the pick reads them. If the total vote count is zero, nothing is picked
			// and null is returned without consulting the rng.
			var picked = updated ? peep.data.ident.rng.PickElement(tmp_entities, tmp_weights, false) : null;

			// The static scratch lists are cleared on every path after the pick, so the next call
			// starts from empty. Returning before this point would leave stale units and weights
			// for the next call.
			tmp_entities.Clear();
			tmp_weights.Clear();

			return picked;
		}

		/// <summary>
		/// These lists are shared by every caller. UpdateScores appends to them and
		/// FindUsingFavorites clears them, so the two calls must always be made as a pair.
		/// </summary>
		static private List<Entity> tmp_entities = new List<Entity>();
		static private List<float> tmp_weights = new List<float>();
		/// <summary>
		/// Builds parallel lists of candidate units and their vote weights for the given task tags.
		/// It returns true only when the summed votes are above zero, so a set of candidates that
		/// are all closed counts as no match.
		/// </summary>
		static private bool UpdateScores(Entity peep, TagList tasktags, int favid, bool onlyopen)
		{
			var favsettings = peep.config.peep.favs;
			float total = 0;
			for (int i = 0, n = tasktags.Count; i < n; ++i) {
				// A unit carrying several of the task tags sits in several tag sets, so it is
				// added once per set. Its votes are counted that many times, which raises its
				// chance of being picked.
				HashSet<Entity> units = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tasktags[i]);

				if (units == null) {
					continue;
				}

				foreach (var unit in units) {
					bool isunit = unit.config.unit != null;
					if (!isunit) {
						continue;
					}

					var tags = unit.config.unit.tags;
					if (tags == null || !tags.ContainsAtLeastOneOf(tasktags)) {
						continue;
					}

					// skip construction stuff
					if (!unit.components.unit.AreAllUtilityNeedsSatisfied()) {
						continue;
					}

					// Priority goes favourite, then new, then default. For example, the favourite
					// scores favvotes even if it is also new; a unit younger than newageindays
					// scores newvotes; any other unit scores defaultvotes. The isunit branch is
					// always true here, because non-units were skipped above.
					bool isfav = unit.id == favid;
					bool isnew = unit.data.unit.GetUnitAgeInDays() < favsettings.newageindays;
					float votes = isfav
						? favsettings.favvotes
						: isnew
							? favsettings.newvotes
							: isunit
								? favsettings.defaultvotes
								: 0;

					// Only units with a workplace component can be zeroed for being closed. A unit
					// with zero votes is still added to the lists, so the indices stay aligned
					// with the weights.
					if (onlyopen && unit.components.workplace != null) {
						if (!unit.components.workplace.IsDuringBusinessHoursNow() || unit.components.placement.NeedsToBeBuilt()) {
							votes = 0;
						}
					}

					tmp_weights.Add(votes);
					tmp_entities.Add(unit);
					total += votes;
				}
			}

			return total > 0;
		}

		/// <summary>
		/// This maps task names to their script generators. Task names missing from this table make
		/// CreateTaskScript log an error and return null.
		/// </summary>
		static ScheduleManager() 
		{ 
			s_gens = new Dictionary<string, Func<TaskContext, GameScript>>()
			{
				{ "go-sleep-at-home", GoSleepAtHome },
				{ "go-putter-at-home", GoPutterAtHome },
				{ "go-work-at-workstation", GoWorkAtWorkstation },
				{ "go-work-tasks", GoWorkTasks },
				{ "go-putter-at-hotel-room", GoPutterAtHotelRoom },
				{ "go-prep-eventspace", GoPrepEventSpace },
				{ "go-perform-or-putter", GoPerformOrPutterInHotelRoom },
				{ "go-get-coffee", GoToRestaurant },
				{ "go-get-breakfast", GoToRestaurant },
				{ "go-get-lunch", GoToRestaurant },
				{ "go-get-dinner", GoToRestaurant },
				{ "go-get-drink", GoToRestaurant },
				{ "go-visit-retail", GoVisitRetail },
				{ "go-visit-casino", GoVisitCasino },
				{ "go-visit-casino-afterevent", GoVisitCasinoAfterEvent },
				{ "go-visit-restaurant-afterevent", GoToRestaurantAfterEvent },
				{ "go-visit-retail-afterevent", GoVisitRetailAfterEvent },
				{ "go-visit-pub-afterevent", GoToRestaurantAfterEvent },
				{ "go-try-hotel-checkin", GoHotelCheckIn },
				{ "go-try-hotel-checkout", GoHotelCheckOut },
				{ "go-attend-event", GoAttendEvent },
				{ "go-continue-event", GoContinueEvent },
				{ "go-end-event", GoEndEvent },
				{ "go-get-vending", GoGetVending },
				{ "go-visit-target", GoVisitTarget },
				{ "go-visit-civic", GoVisitCivic },
				{ "go-end-visit", GoEndVisit },
				{ "go-stay-offsite", GoStayOffsite },
				{ "go-run-errand-1h", GoStayOffsite1H },
				{ "go-run-errand-2h", GoStayOffsite2H },
			};
		}
	}

}
