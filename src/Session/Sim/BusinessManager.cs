using Game.Session;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;

using Game.Services;
using Game.Services.Settings;
using Game.UI.Popups;
using Game.Systems;
using Game.Systems.Events;
using MideTra.Math;
using Game.Util;
using Assets.Code.Music;

namespace Game.Session.Sim
{
    using Debug = UnityEngine.Debug;

	public class BusinessManager : SubManager<SimManager>, ISaveLoadProvider
	{
		#region Data

        public TowerScore score;
        public MideTra.Util.Listeners BeforeDailyRevUpdate;
        public MideTra.Util.Listeners AfterDailyRevUpdate;
        public MideTra.Util.Listeners OnTowerScoresUpdated;
        public DockTracker docks;

        const float MONEY_UPDATE_HOUR = 0.01f;
        const float SATISFACTION_UPDATE_HOUR = 1f;

        AlarmId _moneyAlarm, _satAlarm;
        int _lastMoneyUpdateDay = -1;

		#endregion // Data

		#region Init / Release
        public BusinessManager()
        {
        }

        public void Initialize(SimManager sim)
        {
            score = new TowerScore();

            docks = new DockTracker();
            docks.Initialize();

            BeforeDailyRevUpdate = new MideTra.Util.Listeners();
            AfterDailyRevUpdate = new MideTra.Util.Listeners();
            OnTowerScoresUpdated = new MideTra.Util.Listeners();

            Game.ctx.clock.onClockTick.Add(OnClockTick);
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnAfterCreated);
            Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeDestroyed);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterDestroyed);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnConstructionFinish);
            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnFinishedWithoutLoading);
            Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnFinishedLoading);
            Game.ctx.events.AddListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChanged);

            _moneyAlarm = Game.ctx.clock.ScheduleDailyAlarm(MONEY_UPDATE_HOUR, DoDailyMoneyUpdate);
            _satAlarm = Game.ctx.clock.ScheduleDailyAlarm(SATISFACTION_UPDATE_HOUR, DoDailySatisfactionUpdate);
        }

        public void Release()
        {
            Game.ctx.clock.UnscheduleDailyAlarm(ref _moneyAlarm);
            Game.ctx.clock.UnscheduleDailyAlarm(ref _satAlarm);

            Game.ctx.events.RemoveListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChanged);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnFinishedLoading);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnFinishedWithoutLoading);
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnConstructionFinish);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnAfterCreated);
            Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeDestroyed);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterDestroyed);
            Game.ctx.clock.onClockTick.Remove(OnClockTick);

            OnTowerScoresUpdated.Clear();
            AfterDailyRevUpdate.Clear();
            BeforeDailyRevUpdate.Clear();

            docks.Release();
            docks = null;

            score = null;
        }

        private void OnFinishedWithoutLoading(GameEvent gev)
        {
            MaybeProcessUnlimitedMode();
        }

        private void OnFinishedLoading(GameEvent gev)
        {
            MaybeProcessUnlimitedMode();
            RandomizeNamesInTutorial();

            docks.MarkDirty();
        }

        private void OnGoldenAgeChanged(GameEvent gev)
        {
            UpdateAllUnitsSatisfaction();
        }

        private void RandomizeNamesInTutorial()
        {
            bool istutorial = Game.serv.tutorial.IsAnyRunning;
            bool israndomized = (Game.serv.scenarios.sessionType == ScenarioService.Type.StartedFromFile);

            if (istutorial || israndomized)
            {
                uint seed = Entities.Components.IdentityComponent.Hash(Game.ctx.scenario.rngseed ^ 0x0000ffff);
                IRandom rng = new Xorshift();
                rng.Init(seed);

                foreach (Entity e in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
                {
                    if (e.data.unit != null && e.data.unit.instance != null)
                        e.data.unit.instance.ForceRandomizeName(e.config.unit, rng);
                }
            }
        }

        private void OnClockTick(float previous, float current)
        {
            docks.Update();
        }

        /// <summary>
        /// Runs once per day at MONEY_UPDATE_HOUR. The day-number guard keeps a second firing on
        /// the same day from charging rent, costs, loans and utilities twice.
        /// </summary>
        private void DoDailyMoneyUpdate()
        {
            int day = Game.ctx.clock.currentDayNumber;
            // _lastMoneyUpdateDay starts at -1, so the first update of a session always runs. It
            // is not saved, so after loading it starts over at -1.
            if (day == _lastMoneyUpdateDay)
            {
                Logger.Warning("Double spend detected and skipped");
                return;
            }

            _lastMoneyUpdateDay = day;

            // Order matters. BeforeDailyRevUpdate listeners run before any money moves, and
            // AfterDailyRevUpdate listeners see all of today's revenue, loans and utilities
            // already applied.
            BeforeDailyRevUpdate.Invoke();

            CalculateAllUnitRevsAndOpx();
            CalculateAllLoans();
            CalculateUtilitiesOpx();
            // Unlimited mode is topped up last, after the day's charges, so the player starts the
            // next day back at the configured minimums.
            MaybeProcessUnlimitedMode();

            AfterDailyRevUpdate.Invoke();
            Game.serv.achievements.OnAfterDailyMoneyUpdate();
        }

        private void DoDailySatisfactionUpdate()
        {
            UpdateTowerScoreGoals();
            UpdateAllUnitsSatisfaction();
        }

        private void OnAfterCreated(GameEvent gev)
        {
            UpdateTowerScoreGoals(true, gev.eid);
            MaybeScheduleRefreshIfThisWasADock(gev);
        }

        private void OnBeforeDestroyed(GameEvent gev)
        {
            MaybeScheduleRefreshIfThisWasADock(gev);
        }

        private void OnAfterDestroyed(GameEvent gev)
        {
            UpdateTowerScoreGoals();
        }

        private void OnConstructionFinish(GameEvent gev)
        {
            MaybeScheduleRefreshIfThisWasADock(gev);
        }

        private void MaybeScheduleRefreshIfThisWasADock(GameEvent gev)
        {
            Entity e = Game.ctx.entityman.Find(gev.eid);
            if (e != null && e.config.dock != null)
                docks.MarkDirty();
        }

        private void MaybeProcessUnlimitedMode()
        {
            if (!Game.ctx.scenario.unlimited)
                return;

            Player p = Game.ctx.sim.player;
            UnlimitedModeDef def = Game.serv.globals.settings.cheats.unlimited;

            // These are top-ups, not grants. Each currency is raised only up to its configured
            // value and is never lowered. For example, with def.cash 1,000,000 and cash 1,200,000
            // the gap is negative and nothing happens.
            Money gap = def.cash - p.cash;
            if (gap > 0)
                p.DoAddBatch(gap, Reason.OtherOneTimeRevenue);

            // The cast to int truncates, so a fractional prestige shortfall below 1 grants
            // nothing.
            int prestgap = (int) (def.prestige - Game.ctx.sim.prestige.GetPrestigeCurrent());
            if (prestgap > 0)
                Game.ctx.sim.prestige.ApplyPrestigeGrant(prestgap);

            int buzzgap = def.buzz - p.GetTokens(TokenType.Buzz);
            if (buzzgap > 0)
                p.IncrementTokens(TokenType.Buzz, buzzgap);

            int influence = def.influence - p.GetTokens(TokenType.Favors);
            if (influence > 0)
                p.IncrementTokens(TokenType.Favors, influence);
        }
        #endregion // Init

        #region Calculate Metrics
        private float ScoreEntitiesWithTags(TagList tags)
        {
            var valfor = Game.serv.globals.settings.tags.all;

            var emgr = Game.ctx.entityman;

            float score = 0;
            for (int i = 0, icount = tags.Count; i < icount; ++i)
            {
                string tag = tags[i];

                float tagval = valfor.FindOrDefault(tag, 0);
                // Tags with a missing, zero or negative value are skipped, so they can never lower
                // the score.
                if (tagval <= 0)
                    continue;

                var matches = emgr.GetCachedUnitsByTagUnsafe(tags[i]);
                // A tag with no units returns null and is skipped.
                if (matches == null)
                    continue;

                float count = matches.Count;
                // Each tag with a positive configured value adds tagval * (ln(count) + 1), so
                // score grows logarithmically with the number of matching units. With tagval 10: 1
                // unit gives 10, e ≈ 2.72 units give 20, and 10 units give about 33.
                score += tagval * (UnityEngine.Mathf.Log(count) + 1);
            }

            return score;
        }

        /// <summary>
        /// Rebuilds every rating from scratch, replacing the stored values rather than adding to
        /// them. The move-in achievement hook fires only when onmovein is set, which happens only
        /// from player-created entities.
        /// </summary>
        private void UpdateTowerScoreGoals(bool onmovein = false, int eid = 0)
        {
            foreach (var rdef in Game.serv.globals.settings.economy.ratings)
            {
                float s = ScoreEntitiesWithTags(rdef.tags);
                score.scores[rdef.id] = s;
            }
            OnTowerScoresUpdated.Invoke();
            if (onmovein)
            {
                Game.serv.achievements.OnAfterMoveInScoresUpdate(eid);
            }
        }

        private void UpdateAllUnitsSatisfaction()
        {
        	foreach (var e in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
            {
            	e.components.unit.UpdateSatisfaction();
            }
        }

        private void CalculateAllUnitRevsAndOpx()
        {
            Player player = Game.ctx.sim.player;

            foreach (var e in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
            {
                // Only built units pay rent and operating costs. Service income logs rotate for
                // every unit, built or not, so the logs advance one day either way.
                bool built = !e.components.placement.NeedsToBeBuilt();
                if (built)
                {
                    Money rev = e.components.unit.GetRentContractualActuallyPaid();
                    Money opx = e.components.unit.GetOperatingExpenses();

                    // Zero amounts are skipped so they add no empty entries to the batch. Each
                    // entry carries the entity id for attribution.
                    if (rev != 0)
                        player.DoAddBatch(rev, Reason.RentIncome, e.id);
                    if (opx != 0)
                        player.DoAddBatch(opx, Reason.OtherOpx, e.id);
                }

                if (e.components.service != null)
                {
                    e.components.service.RotateIncomeLogs();
                }
            }
        }

        private void CalculateAllLoans()
        {
            // Loan payments come back already signed. The player's total is changed only when the
            // result is nonzero.
            Money loanpayments = Game.ctx.sim.economy.PerformAllLoanPayments();
            if (loanpayments != 0)
                Game.ctx.sim.player.DoAdd(loanpayments, Reason.LoanPayments);
        }

        private void CalculateUtilitiesOpx()
        {
            Money utils = 0;
            foreach (var kvp in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe())
            {
                if (kvp.Value.components.closet != null)
                    utils += kvp.Value.components.closet.GetUtilitiesOpx();
            }

            // Utilities are always posted, even when the total is 0, unlike rent and loans.
            Game.ctx.sim.player.DoAdd(utils, Reason.Utilities);
        }
        #endregion // Calculate

        #region Lookups
        /// <summary>
        /// Shared static scratch list. It is cleared after every lookup, so FindVendingMachine is
        /// not reentrant.
        /// </summary>
        static List<Entity> tmp_vending = new List<Entity>();
        public Entity FindVendingMachine(Entity peep)
        {
            GridPos? pos = peep.components.placement.GetGridPosition();
            // A peep with no grid position cannot look for a machine and gets null.
            if (pos == null)
                return null;

            Entity match = null;

            Grid grid = Game.ctx.board.grid;
            int y = pos.Value.y;
            grid.CollectFloorEntities(y, (Entity e) => { return (e.config.vending != null); }, tmp_vending);
            match = FindVendingMatch(tmp_vending, peep, pos.Value);
            tmp_vending.Clear();

            return match;
        }

        private Entity FindVendingMatch(List<Entity> vending, Entity peep, GridPos pos)
        {
            // Shuffling with the peep's own rng spreads peeps across machines. The first machine
            // within its maxdistance wins, not the nearest. This shuffles the caller's list in
            // place.
            peep.data.ident.rng.Shuffle(vending);
            for (int i = 0; i < vending.Count; ++i)
            {
                Entity o = vending[i];

                // Only horizontal distance counts, because every candidate is already on the
                // peep's floor.
                float xdist = Math.Abs(pos.x - o.components.placement.GetGridPosition().x);

                float maxdist = o.config.vending.maxdistance.Evaluate();
                if (xdist > maxdist)
                    continue;

                return o;
            }

            return null;
        }
        #endregion // Lookups

        #region Public API
        public struct DailyUnitStats
        {
            public int oldestUnitAge;
            public int countHappy;
            public int countVeryHappy;
        }

        /// <summary>
        /// Thresholds are inclusive, and anyone who counts as very happy is also counted as happy.
        /// Age is floored to whole days.
        /// </summary>
        public DailyUnitStats GetDailyUnitStats()
        {
            DailyUnitStats retval = new DailyUnitStats();

            var ents = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
            foreach (var e in ents)
            {
                float happy = e.data.unit.satvalue.current;
                if (happy >= PeepConstants.HappinessOk) retval.countHappy += 1;
                if (happy >= PeepConstants.HappinessGood) retval.countVeryHappy += 1;

                int age = (int)Math.Floor(e.data.unit.GetUnitAgeInDays());
                if (age > retval.oldestUnitAge)
                    retval.oldestUnitAge = age;
            }
            return retval;
        }

        public int GetProfitableServiceCount(ScoringType type)
        {
            int count = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.
                Where(e => ((e != null) && (e.config.service != null) && (e.config.service.servicetype == type) && (e.components.service.CalculateProfitabilityFraction() >= 0))).Count();
            return count;
        }
        #endregion // Public API

        #region Saving/Loading
        public Hashtable Save()
        {
            Hashtable data = new Hashtable();
            data.Add("score", Game.serv.serializer.Serialize(score));

            return data;
        }

        /// <summary>
        /// If the "score" key fails to deserialize, the TowerScore created in Initialize is kept.
        /// </summary>
        public void Load(Hashtable data)
        {
            SaveLoadUtils.DeserializeSingleKey<TowerScore>(data, "score", (TowerScore score) => {
                this.score = score;
            });
        }
        #endregion // Saving/Loading
	}


    #region Consultants
    /// <summary>
    /// Persisted as a whole through the serializer. lastcost is the favors price of the most recent
    /// purchase, and 0 means nothing has been bought yet.
    /// </summary>
    public class ConsultantManagerData
    {
        public Dictionary<string, bool> activeupgrades = new Dictionary<string, bool>();
        public int lastcost = 0;
    }

    /// <summary>
    /// Upgrades and specials share one escalating favors price. Every purchase of either kind
    /// raises the cost of the next.
    /// </summary>
    public class ConsultantManager : SubManager<SimManager>, ISaveLoadProvider
    {
        public enum SpecialActionType
        {
            None,

            Operations,
            Aesthetics,
            Civics,
            Tourism,
        }

        ConsultantManagerData _data;

        SimManager _manager;
        FavorsSettings _favors;

        public MideTra.Util.Listeners onUpgradesChanged;

        /// <summary>
        /// PromptSpecialAction indexes this with no lookup check, so every action type that can be
        /// prompted needs an entry here. None has none.
        /// </summary>
        public Dictionary<SpecialActionType, Action<ConsultantSpecialDefinition>> SpecialCallbacks;

        #region Init / Release
		public ConsultantManager()
		{
			_data = new ConsultantManagerData();

			SpecialCallbacks = new Dictionary<SpecialActionType, Action<ConsultantSpecialDefinition>>()
			{
				{ SpecialActionType.Aesthetics, SpecialAesthetics },
				{ SpecialActionType.Civics, SpecialCivics },
				{ SpecialActionType.Operations, SpecialOperations },
				{ SpecialActionType.Tourism, SpecialTourism }
			};
		}

        public void Initialize(SimManager manager)
        {
            _manager = manager;
            _favors = Game.serv.globals.settings.currencies.favors;

            onUpgradesChanged = new MideTra.Util.Listeners();
        }

        public void Release()
        {
            onUpgradesChanged.Clear();

            _favors = null;
            _manager = null;
        }
        #endregion // Init

        #region GUI Toggles
        public void ShowPopup()
        {
            if (Game.serv.dialogs.TopPopupUnsafe as ConsultantPopup == null)
                Game.serv.dialogs.AddPopup(new ConsultantPopup());
        }

        public void HidePopup()
        {
            if (Game.serv.dialogs.TopPopupUnsafe as ConsultantPopup != null)
                Game.serv.dialogs.RemoveTopPopup();
        }

        public void ShowPopup(Entity e) { ShowPopup(); }
        public void HidePopup(Entity e) { HidePopup(); }
        #endregion // GUI Toggles

        #region Getters
        public IRandom GetRng()
        {
            return Game.ctx.sim.player.GetRng("consultants");
        }

        public bool IsConsultantOfficePlaced(ConsultantDefinition def)
        {
            var matches = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(def.template);
            return (matches != null && matches.Count > 0);
        }

        public void PlaceConsultantOffice(ConsultantDefinition def)
        {
            HidePopup();

            EntityTemplate template = Game.ctx.entityman.FindTemplate(def.template);
            UnitInstanceData data = UnitInstanceData.Make(template, GetRng());
            Game.serv.input.Push(new Session.Input.MoveInUnitInputMode(data));
        }

        public int GetNextUpgradeCost()
        {
            // The first purchase costs firstcost. After that each price is the last price paid
            // times costmultiplier. For example, with lastcost 10 and a multiplier of 1.5 the next
            // cost is RoundCost(15).
            float cost = (_data.lastcost > 0) ? (_data.lastcost * _favors.costmultiplier.Evaluate()) : _favors.firstcost.Evaluate();
            return _favors.RoundCost(cost);
        }

        public ConsultantUpgradeDefinition FindUpgradeById(string id)
        {
            var cdefs = Game.serv.globals.settings.economy.consultants;
            for (int i = 0, icount = cdefs.Count; i < icount; ++i)
            {
                var ups = cdefs[i].upgrades;
                for (int j = 0, jcount = ups.Count; j < jcount; ++j)
                {
                    var ucheck = ups[j];
                    if (ucheck.id == id)
                        return ucheck;
                }
            }

            return null;
        }

        public bool IsUpgradeActive(ConsultantUpgradeDefinition updef) { return IsUpgradeActive(updef.id); }

        public bool IsUpgradeActive(string id)
        {
            bool active = false;
            // An id with no entry counts as inactive.
            return (_data.activeupgrades.TryGetValue(id, out active)) ? active : false;
        }

        public bool CanUpgradeBeActivated(ConsultantUpgradeDefinition updef)
        {
            if (!updef.reqs.AllSatisfied())
                return false;

            int favorscost = GetNextUpgradeCost();
            // Spending is checked with a negative amount, in the same sign convention
            // IncrementTokens uses for deductions.
            bool gottenough = _manager.player.CanSpendTokens(TokenType.Favors, -favorscost);
            if (!gottenough)
                return false;

            Money cashcost = updef.cashcost.Evaluate();
            gottenough = _manager.player.CanSpend(cashcost);
            if (!gottenough)
                return false;

            return true;
        }

		/// <summary>
		/// Checks only requirements and favors. Specials have no cash cost, and whether the action
		/// would do anything is checked separately in CanRunSpecial.
		/// </summary>
		public bool CanAffordSpecial(ConsultantSpecialDefinition specialdef)
		{
			if (!specialdef.reqs.AllSatisfied())
				return false;

			int favorscost = GetNextUpgradeCost();
			return _manager.player.CanSpendTokens(TokenType.Favors, -favorscost);
		}

        public bool CanRunSpecial(ConsultantSpecialDefinition specialdef)
        {
            switch (specialdef.actiontype)
            {
                case SpecialActionType.Aesthetics:
                case SpecialActionType.Operations:
                case SpecialActionType.Tourism:
                    break;
                case SpecialActionType.Civics:
                    int buzzdiff = GetBuzzDiff();
                    // Civics can run only while the player has less buzz than the most expensive
                    // golden-age cost. Otherwise the favors would buy nothing.
                    return buzzdiff > 0;
                case SpecialActionType.None:
                default:
                    Logger.Warning("Passed in an invalid special action type: " + specialdef);
                    return false;
            }
            return true;
        }
        #endregion // Getters

        #region Upgrades
        public bool PayAndActivateUpgrade(ConsultantUpgradeDefinition updef)
        {
            if (!CanUpgradeBeActivated(updef))
                return false;

            // The upgrade's action runs before any payment, so if the action fails nothing is
            // charged and the upgrade stays inactive.
            bool success = (updef.action == null) ? true : ProcessUpgradeAction(updef.action);
            if (!success)
                return false;

            // The cost is read again before lastcost is updated, so it matches the price
            // CanUpgradeBeActivated checked.
            int favorscost = GetNextUpgradeCost();
            _manager.player.DoAdd(updef.cashcost.Evaluate(), Reason.OtherOneTimeExpense);
            _manager.player.IncrementTokens(TokenType.Favors, -favorscost);
            _data.activeupgrades[updef.id] = true;
            _data.lastcost = favorscost;

            onUpgradesChanged.Invoke();
            Game.serv.achievements.OnAfterConsulantUpgrade(updef.id);
            Game.serv.audio.PlayUISFX(UIEffectType.ConsultantUpgradeGained);
            return true;
        }

		public bool PayForSpecial(ConsultantSpecialDefinition specialdef)
		{
			if (!CanAffordSpecial(specialdef))
				return false;

			int favorscost = GetNextUpgradeCost();
			_manager.player.IncrementTokens(TokenType.Favors, -favorscost);
			// Buying a special raises the next upgrade's price just as an upgrade does.
			_data.lastcost = favorscost;

			onUpgradesChanged.Invoke();
			Game.serv.audio.PlayUISFX(UIEffectType.ConsultantUpgradeGained);

			return true;
		}

        public string GetUpgradeInfo(ConsultantUpgradeDefinition def)
        {
            if (def.mouseover == null)
                return Loc.Get(def.locdesc);

            // Mouseover keys that take parameters need their own case here. Any other key logs a
            // warning and falls back to the plain description.
            switch (def.mouseover)
            {
                case "cons.b.2.specialmouseover":
                    string oldcap = Loc.Height(Game.ctx.board.space.lotHeightCapCurrent);
                    string newcap = Loc.Height(Game.ctx.board.space.lotHeightCapUpgraded);
                    return Loc.Get(def.mouseover, "oldcap", oldcap, "newcap", newcap);

                case "cons.b.4.specialmouseover":
                    string oldareacap = Loc.Area(Game.ctx.board.space.lotFloorSpaceCapCurrent);
                    string newareacap = Loc.Area(Game.ctx.board.space.lotFloorSpaceCapUpgraded);
                    return Loc.Get(def.mouseover, "oldcap", oldareacap, "newcap", newareacap);

                default:
                    Logger.Warning("Missing handler code for consultant mouseover string: " + def.mouseover);
                    return Loc.Get(def.locdesc);
            }
        }

        private bool ProcessUpgradeAction(string action)
        {
            switch (action)
            {
                case "civic-unlock-height-cap": return Game.ctx.board.space.UpgradeHeightCap();
                case "civic-unlock-floor-space": return Game.ctx.board.space.UpgradeFloorSpaceCap();

                default:
                    Logger.Warning("Unknown consultant upgrade action: " + action);
                    return false;
            }
        }
        #endregion // Upgrades

        #region Saving/Loading
        public Hashtable Save()
        {
            Hashtable data = new Hashtable();
            data.Add("data", Game.serv.serializer.Serialize(_data));
            return data;
        }

        public void Load(Hashtable data)
        {
            // Older saves without the "data" key keep the fresh ConsultantManagerData from the
            // constructor.
            if (data.ContainsKey("data"))
            {
                SaveLoadUtils.DeserializeSingleKey<ConsultantManagerData>(data, "data", (ConsultantManagerData result) => {
                    _data = result;
                });
            }
        }
        #endregion // Saving/Loading

        #region Specials
        public void PromptSpecialAction(ConsultantSpecialDefinition def)
        {
            string cost = Loc.Get(def.locprompt, "value", GetNextUpgradeCost());
            // Payment happens only when the player confirms. The cost is worked out again then, so
            // the charge can differ from the price shown if it changed while the popup was open.
            OkCancelPopup.Show(cost, () => {
                if (PayForSpecial(def))
                    SpecialCallbacks[def.actiontype]((def));
            });
        }

        #region Special Types
        private static void SpecialAesthetics(ConsultantSpecialDefinition def)
        {
            Game.ctx.sim.prestige.ApplyPrestigeGrant(def.payout.Evaluate());
        }

        private static void SpecialCivics(ConsultantSpecialDefinition def)
        {
            // Raises buzz exactly to the most expensive golden-age cost, never above it.
            int buzzdiff = GetBuzzDiff();
            if (buzzdiff > 0)
                Game.ctx.sim.player.IncrementTokens(TokenType.Buzz, buzzdiff);
        }

        private static int GetBuzzDiff()
        {
            int curbuzz = Game.ctx.sim.player.GetTokens(TokenType.Buzz);
            int expensivebuzz = Game.ctx.sim.goldenage.GetMostExpensive();
            return (expensivebuzz - curbuzz);
        }

        private static void SpecialOperations(ConsultantSpecialDefinition def)
        {
            foreach (var e in Game.ctx.entityman.GetAllEntities())
            {
                // Only units with grime enabled are reset. All entities are scanned, not only
                // cached units.
                if (e.components.unit != null && e.components.unit.config.grimeenabled)
                    e.components.unit.SetGrime(0);
            }
        }

        private static void SpecialTourism(ConsultantSpecialDefinition def)
        {
            Game.ctx.sim.hotel.data.allratings.RemoveNegativeReviews();
        }
        #endregion // Special Types
        #endregion // Specials
    }
    #endregion // Consultants

    #region Economy
    public class ActiveLoan
    {
        public ActiveLoan() { }
        public ActiveLoan(LoanDefinition def)
        {
            this.id = def.id;
            // Days and payment are truncated to int when the loan is created, and they stay fixed
            // after that.
            this.daysleft = (int) def.days.Evaluate();
            this.paymentamt = (int) def.paymentamt.Evaluate();
        }

        public string id;
        public int daysleft;
        public int paymentamt;

        /// <summary>
        /// For example, 5 days left at a payment of -100 leaves -500 owed. Payments are negative,
        /// so a real debt is negative.
        /// </summary>
        public Money TotalAmountOwed() { return daysleft * paymentamt; }

        public bool CanBeFullyRepaid()
        {
            Money owed = TotalAmountOwed();
            // A total of zero or more counts as nothing to repay, so it reports false.
            return (owed < 0 && Game.ctx.sim.player.CanSpend(owed));
        }
    }

    public class CityEconomy
    {
        public PController econstate = new PController(-1f, 1f, 1f, 1f);
        public int nextcheckts = 0;
    }
    #endregion // Economy
}
