using Game.Services.Settings;
using Game.Session.Quests;
using Game.UI.Session.HUD;
using Game.Services;
using Game.Systems.Events;
using System.Collections.Generic;
using System.Linq;
using Game.Util;

namespace Game.Session.Sim
{
	// goal tracker for hotels
	public class HotelGoalTracker
	{
		public HotelManager mgr { get; private set; }

		/// <summary>
		/// Read fresh from global settings on each access rather than cached.
		/// </summary>
		internal HotelSettings settings { get { return Game.serv.globals.settings.hotels; } }

		// goals that have been completed, awaiting action
		private List<BaseGoal> _toFinish;
		
		public HotelGoalTracker()
		{
		}

		public void Initialize(HotelManager mgr)
		{
			this.mgr = mgr;

			Game.ctx.events.AddListener(GameEventType.GoalProgress, OnGoalProgress);
			Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnNewGame);
			Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnLoadedGame);
			
			_toFinish = new List<BaseGoal>();
		}

		public void Release()
		{
			_toFinish.Clear();
			
			foreach (var def in settings.goaldefs)
			{
				// Only unregisters goals still present; completed goals were already removed in
				// DoMinuteUpdate.
				if (Game.ctx.goal.HasRegisteredGoal(def.goal.id))
					Game.ctx.goal.UnregisterClonedGoal(def.goal.id);
			}
			
			Game.ctx.events.RemoveListener(GameEventType.GoalProgress, OnGoalProgress);
			Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnNewGame);
			Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnLoadedGame);
			
			this.mgr = null;
		}

		// setup
		internal void OnNewGame(GameEvent gev)
		{
			if (!Game.settings.isEP1Enabled())
				return;
			
			foreach (var def in settings.goaldefs)
				Game.ctx.goal.CloneAndRegisterGoal(def.goal);
		}

		internal void OnLoadedGame(GameEvent gev)
		{
			if (!Game.settings.isEP1Enabled())
				return;

			// Materialized with ToList so the goal registry isn't changed while the query is still
			// reading it.
			var goals = settings.goaldefs.Where(def => Game.ctx.goal.HasRegisteredGoal(def.goal.id)).ToList();
			foreach (var def in goals) {
				// Re-cloning after load swaps the loaded goals for fresh clones of the current
				// definitions.
				Game.ctx.goal.UnregisterClonedGoal(def.goal.id);
				Game.ctx.goal.CloneAndRegisterGoal(def.goal);
			}
		}

		public void OnGoalProgress(GameEvent gev)
		{
			var def = settings.FindHotelGoalDef(gev.context);
			if (def == null)
				return;
			
			var goal = Game.ctx.goal.FindGoalOrNull(gev.context);
			if (goal == null)
				return;
			
			// The Contains check stops a goal from being queued twice when progress fires again
			// after it completes.
			if (goal.state.completed && !_toFinish.Contains(goal))
				_toFinish.Add(goal);
		}
		
		internal void DoMinuteUpdate()
		{
			while (_toFinish.Count > 0)
			{
				var goal = _toFinish.RemoveLast();				
				var def = settings.FindHotelGoalDef(goal.id);
				// Assumes every queued goal still has a hotel goal def; only ids that matched a
				// def were queued.
				string msg = Loc.Get(def.ticker, "goal", goal.goal, "prestige", def.prestige);
				Game.ctx.hud.tickers.Add(new TickerEntryText(TickerEntryText.ICON_PRESTIGE, msg, null, 20f));
				
				// add prestige
				Game.ctx.sim.prestige.ApplyPrestigeHotelChange(def.prestige);
				
				// done with goal
				Game.ctx.goal.UnregisterClonedGoal(goal.id);
			}
		}
	}
}
