/*
 * Decides when the player has earned each configured achievement and reports it to the platform
 * handler at most once per ID. On the first session refresh it asks the platform which definitions
 * are already granted, then groups all definitions by type. Each event method fetches the list for
 * its type, skips granted IDs, tests the event's condition and calls Grant. A set of disabled
 * reasons, recomputed on every refresh, makes almost every event method return at once; mod
 * actions ignore only the mods reason. Initialize must run before any event method, since it
 * creates the granted set.
 */
using System;
using UnityEngine;
using MideTra;
using MideTra.Services;
using System.Collections.Generic;
using Game;
using Game.Session.Sim;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Services.Screens;
using Game.Session.Board;
using Game.Systems;
using Game.Services.Settings;
using Game.Util;
using Game.Session.Entities.Config;


namespace Game.Services
{
    public class AchievementsService : MideTra.Services.IService
    {
        /// <summary>
        /// Shared empty list returned for types that have no definitions, so the event loops run
        /// zero times; every caller shares it, so it must stay empty.
        /// </summary>
        private static readonly List<AchievementDefinition> MISSING = new List<AchievementDefinition>();

        /// <summary>
        /// Reasons achievements are off, combined as bits: a tutorial in an unlimited-money
        /// scenario gives DueToTutorial | DueToUnlimitedMode = 5, and any nonzero value makes
        /// IsDisabled true.
        /// </summary>
        [Flags]
        private enum DisabledFlags
        {
            None = 0,
            DueToTutorial = 1 << 0,
            DueToMods = 1 << 1,
            DueToUnlimitedMode = 1 << 2,
        }

        /// <summary>
        /// Counts Loaded and ContextManagersReleaseCompleted events since Initialize; only the
        /// event that brings it to 1 loads granted state and definitions, and later events just
        /// recompute the disabled reasons.
        /// </summary>
        private int _refreshCount;
        /// <summary>
        /// Holds IDs that were either read from the platform or added by Grant; every condition is
        /// checked against it first, so a definition is sent to the platform at most once.
        /// </summary>
        private HashSet<string> _granted; // Set IDs.
        /// <summary>
        /// Definitions grouped by AchievementType; the map stays empty until the first refresh,
        /// which is what IsReady tests.
        /// </summary>
        private Dictionary<AchievementType, List<AchievementDefinition>> _achdefs;
        private DisabledFlags _disabled; // 0 (aka None) means not disabled in any way.

        public AchievementsService() { }

        /// <summary>
        /// Must run before any event method: it creates the granted set and the definition map and
        /// subscribes to the session events that drive the first load.
        /// </summary>
        public void Initialize()
        {
            _granted = new HashSet<string>();
            _achdefs = new Dictionary<AchievementType, List<AchievementDefinition>>(new AchievementTypeEqualityComparer());
            _refreshCount = 0;
            Game.serv.screens.OnSessionEvent.Add(OnSessionChange);
        }

        /// <summary>
        /// Unsubscribes and empties the definition map; _granted becomes null, so Initialize has to
        /// run again before any further events.
        /// </summary>
        public void Release()
        {
            Game.serv.screens.OnSessionEvent.Remove(OnSessionChange);
            DictionaryUtil.Clear(_achdefs);
            _granted = null;
        }

        /// <summary>
        /// True once the first refresh has put at least one type into the definition map.
        /// </summary>
        public bool IsReady { get { return _achdefs.Count > 0; } }

        public bool IsDisabled { get { return _disabled != DisabledFlags.None; } }

        #region Main Interface

        /// <summary>
        /// Runs on every session event, but only Loaded and ContextManagersReleaseCompleted reset
        /// and recompute the disabled reasons.
        /// </summary>
        void OnSessionChange(GameScreenService.SessionEvent evt)
        {
            if (evt == global::Game.Services.Screens.GameScreenService.SessionEvent.Loaded
            || evt == global::Game.Services.Screens.GameScreenService.SessionEvent.ContextManagersReleaseCompleted)
            {
                // It's important that the preliminary disabled check
                // happens before any other context manager release.
                _refreshCount++;
                // Reasons are rebuilt from scratch each time, so a tutorial that has ended or mods
                // that were turned off stop blocking achievements at the next refresh.
                _disabled = DisabledFlags.None;
                if (Game.serv.tutorial.IsAnyRunning)
                {
                    _disabled |= DisabledFlags.DueToTutorial;
                }
                if (Game.serv.mods.CountEnabledMods() > 0)
                {
                    _disabled |= DisabledFlags.DueToMods;
                }
                // Read from the current scenario at refresh time, so a change of scenario takes
                // effect at the next refresh.
                if (Game.ctx.scenario.unlimited)
                {
                    _disabled |= DisabledFlags.DueToUnlimitedMode;
                }
            }

            // AllInactive is too late in the process.
            // ContextManagersReleaseCompleted must be used.
            // However, that notification may be sent multiple times.
            // We must ignore any after we are reset.
            if (_refreshCount == 1)
            {
                // Granted IDs are read from the platform before definitions are indexed, so the
                // very first events already skip achievements the platform reports as unlocked.
                CacheGrantedAchievements();
                DictionaryUtil.Clear(_achdefs);
                List<AchievementDefinition> adefs = Game.serv.globals.settings.achievements.data;
                for (int ii = 0, size = adefs.Count; ii < size; ii++)
                {
                    AchievementDefinition adef = adefs[ii];
                    // Adds the definition to the list for its type, so several definitions of one
                    // type share one list.
                    DictionaryUtil.Add(_achdefs, adef.type, adef);
                }
            }
        }
        #endregion Main Interface

        /// <summary>
        /// Asks the platform handler about every configured definition and records the IDs it
        /// reports as achieved; it only adds to _granted and never removes.
        /// </summary>
        private void CacheGrantedAchievements()
        {
            List<AchievementDefinition> adefs = Game.serv.globals.settings.achievements.data;
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                bool achieved = Game.serv.platform.handler.GetAchievement(adef);
                if (achieved)
                {
                    _granted.Add(adef.id);
                }
            }
        }

        /// <summary>
        /// A type missing from the map logs a warning and yields the shared empty list, so callers
        /// never receive null.
        /// </summary>
        private List<AchievementDefinition> GetAchievementDefinitions(AchievementType type)
        {
            List<AchievementDefinition> adefs = DictionaryUtil.FindOrNull(_achdefs, type);
            if (adefs != null)
            {
                return adefs;
            }
            else
            {
                Logger.Warning("Missing achievement definitions for " + type);
                return MISSING;
            }
        }

        #region Event Interface

        /// <summary>
        /// Runs after the daily money update. Values used by many definitions are computed once up
        /// front, while per-type population, visitor, profitable-service and hotel figures are
        /// queried only for the definitions that need them.
        /// </summary>
        public void OnAfterDailyMoneyUpdate()
        {
            if (IsDisabled)
            {
                return;
            }

            Session.Sim.Money revs = Game.ctx.sim.player.history.yesterday.SumRevs();
            Session.Sim.Money gains = Game.ctx.sim.player.history.yesterday.SumExps();
            Session.Sim.Money profit = revs + gains;
            int pop = Game.ctx.board.peeppos.GetCountLocals();
            Session.Sim.Money cash = Game.ctx.sim.player.cash;
            float prestige = Game.ctx.sim.prestige.GetPrestigeCurrent();
            global::Game.Session.Sim.BusinessManager.DailyUnitStats dayUnitStats =
                Game.ctx.sim.biz.GetDailyUnitStats();
            InfraStats infraStats = Game.ctx.sim.infra.stats;

            // The Daily list also holds DailyServiceSuccess definitions; they fall through this
            // switch with condition false and are handled by OnAfterDailyServiceUpdate instead.
            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Daily);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                // A sub not listed below leaves condition false, so it is never granted here.
                bool condition = false;
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.DailyRevs:
                        // Money thresholds are converted from the definition's value: a value of
                        // 10000 grants once yesterday's revenues reach 10000.
                        condition = revs >= (Session.Sim.Money)adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyProfit:
                        condition = profit >= (Session.Sim.Money)adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyCash:
                        condition = cash >= (Session.Sim.Money)adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyPop:
                        condition = pop >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyOfficePop:
                        condition = Game.ctx.board.peeppos.GetCountByType(PeepType.OfficeWorker) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyApartmentPop:
                        condition = Game.ctx.board.peeppos.GetCountByType(PeepType.Resident) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyPrestige:
                        condition = prestige >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyVisitors:
                        condition = Game.ctx.sim.spawners.CountSpawnedVisitors(true) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUtilPower:
                        // The utility subs compare the claimed amount for each utility range with
                        // value.
                        condition = infraStats.GetClaimed(RangeType.UtilPower) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUtilPhone:
                        condition = infraStats.GetClaimed(RangeType.UtilPhone) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUtilCable:
                        condition = infraStats.GetClaimed(RangeType.UtilCable) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUtilWater:
                        condition = infraStats.GetClaimed(RangeType.UtilWater) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUtilGas:
                        condition = infraStats.GetClaimed(RangeType.UtilGas) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUtilHVAC:
                        condition = infraStats.GetClaimed(RangeType.UtilHVAC) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyTrashOverflow:
                        // This sub ignores value and uses the definition's template list, granting
                        // when CollectorComponent reports a full room among those templates.
                        condition = CollectorComponent.DoesFullRoomExist(adef.templates);
                        break;
                    case AchievementDefinition.Sub.DailyUnitsOld:
                        // dayUnitStats is fetched once per call; the oldest unit age and the happy
                        // and very-happy counts are each compared with value.
                        condition = dayUnitStats.oldestUnitAge >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUnitsHappy:
                        condition = dayUnitStats.countHappy >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyUnitsVeryHappy:
                        condition = dayUnitStats.countVeryHappy >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyMoveoutAge:
                        // Grants once the days since the last move-out reach value; a value of 30
                        // needs 30 days with no move-out.
                        condition = Game.ctx.sim.moveins.stats.GetDaysSinceLastMoveOut() >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyProfitableRestaurants:
                        condition = Game.ctx.sim.biz.GetProfitableServiceCount(ScoringType.Restaurant) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyProfitableStores:
                        condition = Game.ctx.sim.biz.GetProfitableServiceCount(ScoringType.Retail) >= adef.value;
                        break;
                    case AchievementDefinition.Sub.DailyHotelRevenues:
                        // Only yesterday's entries with the HotelRevenues reason count, not total
                        // revenue.
                        condition = Game.ctx.sim.player.history.yesterday.SumByReason(Session.Sim.Reason.HotelRevenues)
                            >= (Session.Sim.Money)adef.value;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Second daily pass over the same Daily list, run after the service update; only
        /// DailyServiceSuccess is tested here.
        /// </summary>
        public void OnAfterDailyServiceUpdate()
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Daily);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                bool condition = false;
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.DailyServiceSuccess:
                        condition = Game.ctx.sim.support.GetServiceCountExceptBuilding() >= adef.value;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// After move-in scores change it checks three groups: tower ratings against the current
        /// scores, then template counts and tag counts for the entity with ID eid.
        /// </summary>
        public void OnAfterMoveInScoresUpdate(int eid)
        {
            if (IsDisabled)
            {
                return;
            }

            TowerScore tscore = Game.ctx.sim.biz.score;

            // Tower.
            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Ratings);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                // subid selects which tower score to read, so each rating definition targets one
                // score and its own threshold.
                if (tscore.GetScore(adef.subid) >= adef.value)
                {
                    Grant(adef);
                }
            }

            // Template.
            Entity entity = Game.ctx.entityman.Find(eid);
            // If no entity is found, no template or tag definition is granted, but the rating
            // checks above have already run.
            adefs = GetAchievementDefinitions(AchievementType.CountEachTemplate);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                if (entity != null && CountByTemplate(adef, entity))
                {
                    Grant(adef);
                }
            }

            // Tag.
            TagList etags = entity != null && entity.config.unit != null ? entity.config.unit.tags : null;
            adefs = GetAchievementDefinitions(AchievementType.CountTagged);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                if (etags != null && CountTagged(adef, etags))
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Runs after floor statistics change: BoardStatsFloors compares the highest floor with
        /// value, and BoardStatsTiles compares the floor tile count.
        /// </summary>
        public void OnAfterFloorStatsChange()
        {
            if (IsDisabled)
            {
                return;
            }

            BuildingStats stats = Game.ctx.board.space.stats;
            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.BoardStats);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                bool condition = false;
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.BoardStatsFloors:
                        condition = stats.maxFloor >= adef.value;
                        break;
                    case AchievementDefinition.Sub.BoardStatsTiles:
                        condition = stats.floorTiles >= adef.value;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// allCategoriesTotal feeds the total-campaign goal; BuzzCampaign needs categoryId to equal
        /// subid and the caller's flag that everything in that category has run.
        /// </summary>
        public void OnAfterGoldenAgeStarted(string optid, string categoryId, bool allRunInCategory, int allCategoriesTotal)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Buzz);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                bool condition = false;
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.BuzzTotalCampaigns:
                        condition = allCategoriesTotal >= adef.value;
                        break;
                    case AchievementDefinition.Sub.BuzzCampaign:
                        condition = categoryId == adef.subid && allRunInCategory;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Grants every Contracts definition whose subid equals the completed contract ID; sub is
        /// not checked.
        /// </summary>
        public void OnAfterContractCompleted(string id)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Contracts);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                if (adef.subid == id)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// medalCount from the caller is compared with each value: with definitions at 1, 5 and 10,
        /// a count of 5 grants the first two.
        /// </summary>
        public void OnAfterGoldMedalAchieved(int medalCount)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.GoldMedals);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                if (medalCount >= adef.value)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Any repayment grants every Loans definition whose sub is LoanRepaid; neither the amount
        /// nor the loan is considered.
        /// </summary>
        public void OnAfterSomeLoanRepaid()
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Loans);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                if (adef.sub == AchievementDefinition.Sub.LoanRepaid)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// ConsultantUpgradeAny grants on any upgrade; ConsultantUpgrade needs subid to equal the
        /// upgraded ID.
        /// </summary>
        public void OnAfterConsulantUpgrade(string id)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Consultants);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                bool condition = false;
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.ConsultantUpgradeAny:
                        condition = true;
                        break;
                    case AchievementDefinition.Sub.ConsultantUpgrade:
                        condition = adef.subid == id;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// RenovateAny grants on any renovation start; RenovateAll grants only when the caller
        /// passes renovateAll.
        /// </summary>
        public void OnAfterRenovateStarted(bool renovateAll)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Renovate);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                bool condition = false;
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.RenovateAny:
                        condition = true;
                        break;
                    case AchievementDefinition.Sub.RenovateAll:
                        condition = renovateAll;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Mod achievements can be granted while mods are the reason achievements are off, because
        /// only the other reasons stop this method.
        /// </summary>
        public void OnAfterModAction(bool hasany, bool enabledany)
        {
            // No matter what this should be disabled in these cases.
            bool decision = (_disabled & ~DisabledFlags.DueToMods) != DisabledFlags.None;
            // With _disabled = DueToMods (2), 2 & ~2 = 0, so the method goes on; with
            // DueToTutorial added (3), 3 & ~2 = 1, so it returns.
            if (decision)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.Mods);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                bool condition = false;
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                switch (adef.sub)
                {
                    // ModDownload needs the caller to report that any mod is present; ModUse needs
                    // any mod enabled.
                    case AchievementDefinition.Sub.ModDownload:
                        condition = hasany;
                        break;
                    case AchievementDefinition.Sub.ModUse:
                        condition = enabledany;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Special types expect exactly one definition each; AwardSingleton enforces that and also
        /// applies the disabled check.
        /// </summary>
        public void OnAfterWallpaperStarted()
        {
            AwardSingleton(AchievementType.SpecialWallpaper);
        }

        public void OnAfterAdaSeenAll()
        {
            AwardSingleton(AchievementType.SpecialAda);
        }

        /// <summary>
        /// IsReady keeps this from running before definitions are loaded, when AwardSingleton would
        /// only log a warning about a missing type.
        /// </summary>
        public void OnMainMenuShowing()
        {
            if (IsReady && !IsDisabled)
            {
                if (Game.serv.tutorial.AreAllAvailableTutorialsCompleted())
                {
                    AwardSingleton(AchievementType.SpecialTutorials);
                }
            }
        }
        #endregion Event Interface

        /// <summary>
        /// Grants the sole definition of a type. Zero definitions, which includes the shared empty
        /// list for a missing type, or more than one logs a warning with the count and grants
        /// nothing; two definitions, for example, log "got 2".
        /// </summary>
        private void AwardSingleton(AchievementType type)
        {
            if (IsDisabled)
            {
                return;
            }
            List<AchievementDefinition> adefs = GetAchievementDefinitions(type);
            int size = adefs == null ? -1 : adefs.Count;
            if (size == 1)
            {
                AchievementDefinition adef = adefs[0];
                if (!WasGranted(adef))
                {
                    Grant(adef);
                }
            }
            else
            {
                Logger.Warning("Unexpected number of achievements for type " + type + " got " + size);
            }
        }

        /// <summary>
        /// Grants each HotelCheckin definition whose tags share at least one tag with the room's
        /// unit tags; the room must have a unit config.
        /// </summary>
        public void OnAfterCheckin(Entity room)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.HotelCheckin);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                bool condition = adef.tags.ContainsAtLeastOneOf(room.config.unit.tags);
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// HotelReviews compares the hotel's overall rating total with value; other subs are
        /// ignored.
        /// </summary>
        public void OnAfterCheckout()
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.HotelCheckout);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                bool condition = false;
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                switch (adef.sub)
                {
                    case AchievementDefinition.Sub.HotelReviews:
                        condition = Game.ctx.sim.hotel.data.allratings.overall.total >= adef.value;
                        break;
                }
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// Uses the same tag-overlap rule as check-in, applied to the room where a hotel event
        /// starts.
        /// </summary>
        public void OnAfterEventStarted(Entity room)
        {
            if (IsDisabled)
            {
                return;
            }

            List<AchievementDefinition> adefs = GetAchievementDefinitions(AchievementType.HotelEvent);
            for (int ii = 0, size = adefs.Count; ii < size; ++ii)
            {
                AchievementDefinition adef = adefs[ii];
                if (WasGranted(adef))
                {
                    continue;
                }
                bool condition = adef.tags.ContainsAtLeastOneOf(room.config.unit.tags);
                if (condition)
                {
                    Grant(adef);
                }
            }
        }

        /// <summary>
        /// A null definition counts as not granted.
        /// </summary>
        private bool WasGranted(AchievementDefinition def)
        {
            return def != null && _granted.Contains(def.id);
        }

        /// <summary>
        /// Records the ID locally before telling the platform, so later events skip this definition
        /// without asking the platform again.
        /// </summary>
        private void Grant(AchievementDefinition def)
        {
            _granted.Add(def.id);
            Game.serv.platform.handler.SetAchievement(def);
        }

        /// <summary>
        /// True only when the entity's own template is listed and every listed template has at
        /// least value cached entities. With templates A and B, value 3 and counts 4 and 2, the
        /// result is false. A template with no cached set also gives false.
        /// </summary>
        private bool CountByTemplate(AchievementDefinition def, Entity entity)
        {
            if (entity == null || entity.config == null || !def.templates.Contains(entity.config.template))
            {
                return false;
            }
            for (int ii = 0, size = def.templates.Count; ii < size; ++ii)
            {
                string template = def.templates[ii];
                HashSet<Entity> etemplates = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
                if (etemplates == null || etemplates.Count < def.value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Needs the entity to carry one of the definition's tags, then sums cached unit counts tag
        /// by tag, so a unit with two listed tags counts twice. Tags x and y with 3 and 2 units and
        /// value 5 give true.
        /// </summary>
        private bool CountTagged(AchievementDefinition def, TagList etags)
        {
            if (etags == null || !etags.ContainsAtLeastOneOf(def.tags))
            {
                return false;
            }
            int count = 0;
            for (int ii = 0, size = def.tags.Count; ii < size; ++ii)
            {
                string tag = def.tags[ii];
                HashSet<Entity> units = Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tag);
                if (units != null)
                {
                    count += units.Count;
                }
            }
            return count >= def.value;
        }
    }
}
