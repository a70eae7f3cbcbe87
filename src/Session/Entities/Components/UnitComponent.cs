using System;
using System.Collections.Generic;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.UI.Popups;
using Game.UI.Session;
using Game.Util;
using MideTra.Math;
using System.Collections;
using UnityEngine;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Per-unit game logic: rent and eviction pricing, grime from age and foot traffic,
    /// satisfaction, service requests and their timeouts, utility needs, visitor spawning, daily
    /// trash output and unhappy move-outs. All of its alarms are scheduled in OnAfterEntityAdded
    /// and must be unscheduled in OnBeforeEntityRemoved.
    /// </summary>
    public class UnitComponent : BaseComponent
    {
        public UnitConfig config
        {
            get
            {
                return _baseConfig as UnitConfig;
            }
        }

        public UnitData data
        {
            get
            {
                return _entity.data.unit;
            }
        }

        private float moveOutHour;
        private float grimeCheckHour;
        private float trashGenHour;
        private float updateOffset;

        private AlarmId grimeAlarm;
        private AlarmId updateAlarm;
        private AlarmId trashGenAlarm;
        private AlarmId moveOutAlarm;
        private List<AlarmId> visitorAlarms;

        private bool _needToRefreshUtilityNotifs;
        private bool _needToRefreshSatisfaction;
        private Action<ISmartValueModifier, float> _satCallback = (a, b) => { };

        public Money GetRentFairMarketRate()
        {
            var gridpos = _entity.components.placement.GetGridPosition();

            // A unit that has no instance data yet is priced from the entity config. Once an
            // instance exists, its own data sets the market rate.
            if (data.instance == null)
            {
                return UnitConfig.GetRentMarketRate(gridpos, _entity.config);
            }
            else
            {
                return UnitConfig.GetRentMarketRate(gridpos, data.instance);
            }
        }

        public Money GetRentContractualBase()
        {
            return _entity.data.unit.rent;
        }

        /// <summary>
        /// Contract rent times the payment multiplier times the economy multiplier. For example,
        /// rent 1000 with rentmod 1.2 and economy 0.9 pays 1080.
        /// </summary>
        public Money GetRentContractualActuallyPaid()
        {
            var initialRent = _entity.data.unit.rent;

            float paymentMultiplier = _entity.data.unit.rentmod;
            float economyMultiplier = Game.ctx.sim.economy.FindRentMultiplierForEntity(_entity);

            return new Money(initialRent * paymentMultiplier * economyMultiplier);
        }

        public Money GetBuildCost()
        {
            // The cheat makes building free, whatever the grid position.
            if (Game.serv.globals.settings.cheats.ignoreallrequirements)
            {
                return (Money)0;
            }

            var gridpos = _entity.components.placement.GetGridPosition();
            return UnitConfig.GetBuildCost(gridpos, _entity.config);
        }

        public Money GetOperatingExpenses()
        {
            return (Money)config.opx.Evaluate(_entity);
        }

        public void SetRentMultiplier(float rentmod)
        {
            _entity.data.unit.rentmod = rentmod;
        }

        public void SetGrime(float grime)
        {
            // when grime is maxed, it forces a repair
            grime = Mathf.Clamp01(grime);
            _entity.data.unit.grime = grime;
            _entity.components.sprite.SetGrimeAlphaFromGrime(grime, UnitConfig.GRIME_REPAIR_THRESHOLD);
        }

        public override void OnAfterEntityAdded(bool loaded)
        {
            base.OnAfterEntityAdded(loaded);

            // generate so the values stay consistent in the session per unit
            moveOutHour = entity.components.ident.ConvertIdToHashFloat(456) * 24;
            grimeCheckHour = entity.components.ident.ConvertIdToHashFloat(465) * 24;
            // This offset is not scaled by 24. It shifts the hourly alarm, the per-second update
            // and the visitor windows by less than an hour or so, which staggers units within the
            // same hour.
            updateOffset = entity.components.ident.ConvertIdToHashFloat(654);

            updateAlarm = Game.ctx.clock.ScheduleHourlyAlarm(updateOffset, DoHourlyUpdate);

            if (config.visitors != null)
            {
                visitorAlarms = new List<AlarmId>();
                for (int i = 0; i < config.visitors.Count; i++)
                {
                    VisitorRequestConfig visitor = config.visitors[i];
                    // Each visitor window is shifted by the same per-unit offset. Each alarm
                    // captures its own visitor config, so every window spawns only its own
                    // template.
                    var id = Game.ctx.clock.ScheduleAlarmRepeatingRangeWithRandomOffset(visitor.time.from + updateOffset, visitor.time.to + updateOffset, 1f,
                        entity.data.ident.rng, () => { MakeSpawnRequests(visitor); });
                    visitorAlarms.Add(id);
                }
            }

            if (config.grimeenabled)
            {
                grimeAlarm = Game.ctx.clock.ScheduleDailyAlarm(grimeCheckHour, DoGrimeUpdate);
            }

            if (config.trashproduced != null)
            {
                // A trash hour of 0 stays at 0 with no offset. Any other hour gets the per-unit
                // offset added.
                trashGenHour = config.trashhour != 0f ? config.trashhour + updateOffset : 0;
                trashGenAlarm = Game.ctx.clock.ScheduleDailyAlarm(trashGenHour, DoDailyTrashGeneration);
            }

            _satCallback += OnSatisfactionChange;

            // A newly placed unit refreshes its utility notifs on the first second tick. A loaded
            // unit waits until something claims or changes a utility.
            _needToRefreshUtilityNotifs = !loaded;

            _entity.components.sprite.SetGrimeAlphaFromGrime(_entity.data.unit.grime, UnitConfig.GRIME_REPAIR_THRESHOLD);

            // Only new placements get a fresh instance rolled from the unit's rng. Loaded units
            // keep their saved instance and name.
            if(!loaded && config.resetnameonadd)
            {
                var ctx = UnitInstanceData.Make(_entity.config, _entity.data.ident.rng);
                PopulateFromRecipe(ctx);
            }
        }

        public override void OnBeforeEntityRemoved(bool shutdown)
        {
            base.OnBeforeEntityRemoved(shutdown);

            // Unscheduling runs under the same config checks used when scheduling, so every alarm
            // that was created gets removed.
            _satCallback -= OnSatisfactionChange;

            Game.ctx.clock.UnscheduleDailyAlarm(ref updateAlarm);

            if (config.visitors != null)
            {
                for (int i = 0; i < visitorAlarms.Count; i++)
                {
                    var id = visitorAlarms[i];
                    Game.ctx.clock.UnscheduleDailyAlarm(ref id);
                }
                // The list is cleared so that a removal without a matching add cannot unschedule
                // stale ids.
                visitorAlarms.Clear();
            }

            if (config.grimeenabled)
            {
                Game.ctx.clock.UnscheduleDailyAlarm(ref grimeAlarm);
            }

            if (config.trashproduced != null)
            {
                Game.ctx.clock.UnscheduleDailyAlarm(ref trashGenAlarm);
            }

            // The move-out alarm only exists while the tenant is in danger, so it is removed only
            // when it is set.
            if (!moveOutAlarm.isNull)
            {
                Game.ctx.clock.UnscheduleDailyAlarm(ref moveOutAlarm);
            }
        }

        /// <summary>
        /// A call that is not immediate only raises a flag. The real work happens at most once per
        /// sim second in DoSecondUpdate, which merges bursts of requests into one.
        /// </summary>
        public void UpdateSatisfaction(bool immediate = true)
        {
            if (immediate)
            {
                UpdateSatisfactionNow();
            }
            else
            {
                _needToRefreshSatisfaction = true;
            }
        }

        private void UpdateSatisfactionNow()
        { 
            // Reasons are cleared first because the evaluate callback and the requirement step
            // write them again on this pass.
            _entity.data.unit.ClearSatReasons();

            var basevalue = config.satisfaction.Evaluate(_entity, _satCallback);

            // PART I: Unfulfilled Requirements & services

            float requirementsPenalty = ComputeFailedRequirements(_entity);
            float servicePenalty = ComputeServiceRequestPenalty();

            // PART II: Everything combined

            var result = basevalue + requirementsPenalty + servicePenalty;

            if (Game.serv.globals.settings.cheats.forcehappy)
            {
                result = 1f;
            }

            _entity.data.unit.satvalue.SetGoal(result);

            if (_entity.components.notif != null)
            {
                bool inDanger = IsInDangerOfMovingOut();

                // The upset notif is compared with the danger state in both directions, so it is
                // added or removed only when the state changes, and the hint is offered only on
                // the add.
                if (inDanger && !_entity.components.notif.IsAdded(NotifType.UnitUpset))
                {
                    _entity.components.notif.Add(NotifType.UnitUpset);
                    OneTimeHintUtil.ShowHint("hints.unit.upset", _entity);
                }

                if (!inDanger && _entity.components.notif.IsAdded(NotifType.UnitUpset))
                {
                    _entity.components.notif.Remove(NotifType.UnitUpset);
                }
            }
        }

        public void PopulateFromRecipe(UnitInstanceData data)
        {
            _entity.data.unit.instance = data;
        }

        public void Update()
        {
            if (Game.ctx.clock.DidSimSecondChangeOnLastFrame(updateOffset))
            {
                DoSecondUpdate();
            }
        }

        private void DoSecondUpdate()
        {
            // A utility refresh forces a satisfaction refresh too. Satisfaction is recomputed
            // before the notifs are updated.
            _needToRefreshSatisfaction = _needToRefreshSatisfaction || _needToRefreshUtilityNotifs;

            if (_needToRefreshSatisfaction)
            {
                _needToRefreshSatisfaction = false;
                UpdateSatisfactionNow();
            }

            if (_needToRefreshUtilityNotifs)
            {
                _needToRefreshUtilityNotifs = false;
                UpdateUtilityNotifs();
            }
        }

        private void DoHourlyUpdate()
        {
            if (!_entity.enabled)
            {
                return;
            }

            // Expired requests are only checked while some service is still needed. Requests left
            // over after needs drop to none are not aged here.
            if (DoesNeedAnyService())
            {
                TryAddNewServiceRequests();
                UpdateExpiredServiceRequests();
            }

            _entity.data.unit.satvalue.Update();

            // A daily alarm is armed while the tenant is in danger and dropped once they recover.
            // The move itself is still a dice roll in MoveOut.
            bool shouldMoveOut = IsInDangerOfMovingOut();

            if (shouldMoveOut && moveOutAlarm.isNull)
            {
                moveOutAlarm = Game.ctx.clock.ScheduleDailyAlarm(moveOutHour, MoveOut);
            }

            if (!shouldMoveOut && !moveOutAlarm.isNull)
            {
                Game.ctx.clock.UnscheduleDailyAlarm(ref moveOutAlarm);
            }
        }

        private void DoGrimeUpdate()
        {
            if (!_entity.enabled)
            {
                return;
            }

            var trafficHeatmap = Game.ctx.board.heatmaps.GetHeatmap(HeatmapType.trafficHeatmap);

            float maxTraffic = 0;
            // Wear uses the busiest footprint cell, not an average.
            _entity.components.placement.ForEachFootprintPosition(gridPos =>
            {
                float traffic = trafficHeatmap.GetValue(gridPos);

                if (traffic > maxTraffic)
                {
                    maxTraffic = traffic;
                }
            }, false);

            float custodianDelta = 0f;
            if (Game.ctx.sim.biz.docks.IsConsumerPresent(DockConfig.Type.Custodian, _entity.data.placement.gridpos.y))
            {
                custodianDelta = Game.serv.globals.settings.economy.broomClosetGrimeDelta.Evaluate();
            }

            // The daily delta is clamped to 0..1. A negative custodian delta can cancel age and
            // traffic wear, but it can never lower grime, because the clamp floors the delta at 0.
            float grimeDelta = Mathf.Clamp01(config.dailyagewear + config.dailytrafficwear * maxTraffic + custodianDelta);
            float newGrime = _entity.data.unit.grime + grimeDelta;
            SetGrime(newGrime);
        }

        public string GetInstanceOrCategoryName()
        {
            var ctx = _entity.data.unit.instance;
            return ctx == null ? config.GetLocalizedCategoryOrName() : ctx.name;
        }

        private void OnSatisfactionChange(ISmartValueModifier mod, float delta)
        {
            // Zero deltas are skipped, so a modifier that has no effect leaves no reason entry.
            if (delta != 0f)
            {
                if (mod is ISatisfactionModifier)
                {
                    var key = ((ISatisfactionModifier)mod).GetReason();
                    _entity.data.unit.satreasons[(int)key] = delta;
                }
            }
        }

        public float ComputeFailedRequirements(Entity caller)
        {
            if (!_entity.enabled)
            {
                return 0f;
            }

            if (_entity.config.placement.reqs == null)
            {
                return 0f;
            }

            float sum = 0f;

            var enumerator = _entity.config.placement.reqs;
            for (int i = 0, count = enumerator.Count; i < count; i++)
            {
                var req = enumerator[i];

                // A single requirement can hold both interfaces, and then both failure offsets add
                // to the sum.
                if (req is IGameStateRequirement)
                {
                    var stateReq = (IGameStateRequirement)req;
                    if (!stateReq.IsSatisfied(caller))
                    {
                        float delta = stateReq.SatisfactionOffsetOnFailure();
                        sum += delta;
                    }
                }


                if (req is IPlacementWithSathitRequirement)
                {
                    var placeWithStatusReq = (IPlacementWithSathitRequirement)req;
                    if (!placeWithStatusReq.IsPlacementStillValid(caller))
                    {
                        float delta = placeWithStatusReq.SatisfactionOffsetOnFailure();
                        sum += delta;
                    }
                }
            }

            if (sum != 0f)
            {
                // ReasonPlacementReq is only written when the sum is non-zero. The reasons were
                // already cleared at the start of the satisfaction update.
                _entity.data.unit.satreasons[(int)SatisfactionReason.ReasonPlacementReq] = sum;
            }

            return sum;
        }

        /// <summary>
        /// Only state requirements give text here. Placement-with-sathit failures change
        /// satisfaction but are not listed.
        /// </summary>
        public void GetFailedRequirementsStrings(Entity caller, IList<string> list, string prefix)
        {
            if (_entity.config.placement.reqs == null)
            {
                return;
            }

            var enumerator = _entity.config.placement.reqs;
            for (int i = 0, count = enumerator.Count; i < count; i++)
            {
                var req = enumerator[i];

                if (req is IGameStateRequirement)
                {
                    var stateReq = (IGameStateRequirement)req;
                    if (!stateReq.IsSatisfied(caller))
                    {
                        var explanation = stateReq.Explain();

                        if (explanation.visible)
                        {
                            list.Add(prefix + explanation.text);
                        }
                    }
                }
            }
        }

        public Money GetEvictionCost()
        {
            // A missing basefee or rentpercent counts as 0. The percent is on a 0..100 scale, so
            // 10 on rent paid of 1080 plus a fee of 50 gives -158.
            float fixcost = config.evict.basefee == null ? 0f : config.evict.basefee.Evaluate(_entity);
            float paidrentpercent = config.evict.rentpercent == null ? 0f : config.evict.rentpercent.Evaluate(_entity);
            float recentrent = GetRentContractualActuallyPaid();

            // The cost is returned as a negative Money, the form that CanSpend and DoAdd receive.
            var value = -(Money)(fixcost + recentrent * (paidrentpercent / 100f));
            return value;
        }

        public bool CanEvict()
        {
            return Game.ctx.sim.player.CanSpend(GetEvictionCost());
        }

        public void StartEviction()
        {
            var isEnoughMoney = CanEvict();
            var evictionCost = GetEvictionCost();

            // When the cost is zero the player is asked to confirm a plain removal, with no money
            // check.
            if (evictionCost != (Money)0)
            {
                if (isEnoughMoney)
                {
                    float prestigePenalty = _entity.components.prestige == null ? 0f : _entity.components.prestige.FindMoveOutPenalty(true);
                    string key = prestigePenalty < 0f ? "ui.info.eviction.costplus" : "ui.info.eviction.cost";
                    string message = Services.Loc.Get(key, "cost", Services.Loc.Money(evictionCost), "prestige", prestigePenalty);
                    OkCancelPopup.Show(message, OnEvictConfirm);
                }
                else
                {
                    string message = Services.Loc.Get("ui.info.eviction.fail", "cost", Services.Loc.Money(evictionCost));
                    OkPopup.Show(message);
                }
            }
            else
            {
                var message = Services.Loc.Get("ui.info.destroy");
                OkCancelPopup.Show(message, OnEvictConfirm);
            }
        }

        private void OnEvictConfirm()
        {
            // Funds are checked again on confirm, because the balance can change while the popup
            // is open.
            var isEnoughMoney = CanEvict();

            if (isEnoughMoney)
            {
                PayAndEvict();
            }
        }

        private void PayAndEvict()
        {
            var evictionCost = GetEvictionCost();
            if (evictionCost != (Money)0)
            {
                Game.ctx.sim.player.DoAdd(evictionCost, Reason.OtherOneTimeExpense, _entity);
            }

            VfxUtil.MaybeSpawnBuildFx(entity.config, entity.components.placement.GetGridPosition());
            Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(entity, MoveOutType.Evicted);
        }

        public void SaveStatsOnMoveIn()
        {
            // The rent is locked to the market rate at move-in, so later market changes do not
            // reach this contract.
            data.rent = GetRentFairMarketRate();
            data.moveintimestamp = Game.ctx.clock.elapsedSimSeconds;
        }

        public bool IsInDangerOfMovingOut()
        {
            var threshold = _entity.config.unit.moveout.threshold == null ? 0f : _entity.config.unit.moveout.threshold.Evaluate(_entity);
            float delta = data.satvalue.current - threshold;
            // A 0.05 margin means the tenant counts as in danger only once satisfaction is more
            // than 0.05 below the threshold. For example, a threshold of 0.4 needs a current value
            // under 0.35.
            return delta + 0.05f < 0;
        }

        public void MoveOut()
        {
            // No tenant moves out while any tutorial runs or while modifiers are ignored.
            if(Game.serv.tutorial.IsAnyRunning)
            {
                return;
            }

            if (Game.serv.globals.settings.cheats.ignoremodifiers)
            {
                return;
            }

            var prob = entity.config.unit.moveout.dailyprob == null ? 0f : entity.config.unit.moveout.dailyprob.Evaluate(_entity);

            // This rolls once per daily alarm. A missing dailyprob counts as 0, so the tenant
            // never leaves.
            bool doesMoveOut = entity.data.ident.rng.GenerateFloat() < prob;
            if (doesMoveOut)
            {
                Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(entity, MoveOutType.LeftUnhappy);
            }
        }

        private List<ServiceRequestConfig> GetNeededServices()
        {
            return Game.ctx.sim.support.GetNeededServices(_entity.config);
        }

        public bool DoesNeedAnyService()
        {
            List<ServiceRequestConfig> neededServices = GetNeededServices();
            return neededServices != null && neededServices.Count > 0;
        }

        public bool DoesNeedService(SupportTaskType type)
        {
            List<ServiceRequestConfig> neededServices = GetNeededServices();
            if (neededServices != null)
            {
                foreach (ServiceRequestConfig reqConfig in neededServices)
                {
                    if (reqConfig.tasktype == type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsUnitBusinessOpen()
        {
            return _entity.components.workplace.IsDuringBusinessHoursNow() && !_entity.components.placement.NeedsToBeBuilt();
        }

        public void TryAddNewServiceRequests()
        {
            List<ServiceRequestConfig> neededServices = GetNeededServices();
            if (neededServices == null)
            {
                return;
            }
            for (int i = 0, count = neededServices.Count; i < count; i++)
            {
                ServiceRequestConfig reqConfig = neededServices[i];

                // The build and workplace checks sit inside the loop. Each check skips the current
                // config; a missing workplace is logged rather than thrown.
                if (_entity.components.placement.NeedsToBeBuilt())
                {
                    continue;
                }

                //NOTE: Should be handled through verification since this configuration is set in console.
                if (reqConfig.businesshoursonly && _entity.components.workplace == null)
                {
                    Logger.Warning(reqConfig.tasktype + " is set to businesshoursonly, so it must be targeting a business, failed for " + _entity.GetUniqueName());
                    continue;
                }

                //NOTE: Should be handled through verification since this configuration is set in console.
                if (reqConfig.businesshoursonly && reqConfig.taskspawnhours.initialized)
                {
                    Logger.Warning(reqConfig.tasktype + " should only set businesshoursonly or taskspawn hours but not both, failed for " + _entity.GetUniqueName());
                }


                // This is reached only with a workplace present, because the check above skips
                // configs that have none.
                if (reqConfig.businesshoursonly && !_entity.components.workplace.IsDuringBusinessHoursNow())
                {
                    continue;
                }

                if (reqConfig.taskspawnhours.initialized && !reqConfig.taskspawnhours.InsideInterval(Game.ctx.clock.currentHourOfDayF))
                {
                    continue;
                }

                // Once a hotel room has no checked-in guests, it stops all remaining configs this
                // hour, not just this one.
                if (_entity.components.hotelroom != null)
                {
                    if (!Game.ctx.sim.hotel.DoesHaveGuestsCheckedIn(_entity))
                    {
                        return;
                    }
                }


                float prob = _entity.data.ident.rng.GenerateFloat();

                // The request spawns when the roll is at or below the probability.
                if (prob > reqConfig.probability)
                {
                    continue;
                }

                // Only one request per task type can be open at a time.
                if (AlreadyWaitingForService(reqConfig.tasktype))
                {
                    continue;
                }

                //GUARD CLAUSE : Add new request
                AddServiceRequest(reqConfig.tasktype, reqConfig.workhours, reqConfig.timeouthours, reqConfig.timeouteffect);
            }
        }

        public bool AlreadyWaitingForService(SupportTaskType type)
        {
            List<ServiceRequestData> serviceReqs = data.servicereqs;
            for (int i = 0, count = serviceReqs.Count; i < count; i++)
            {
                if (serviceReqs[i].type == type)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddServiceRequest(SupportTaskType type, float workhours, float timeoutHours, float failureHappyDelta)
        {
            float starttime = Game.ctx.clock.elapsedSimSeconds;
            float timeouttime = starttime + timeoutHours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

            // task timeout starts the counter when the unit starts being upset
            // but then, the request will still be allowed to live on in the queues
            // a check then makes sure it does not execute after timeout + 48h
            // limitation: there can only be one request per task type
            float killtime = timeouttime + 48f * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

            var pool = ServiceRequestData.pool;
            // Records come from a shared pool and must be freed back to it whenever they are
            // removed from servicereqs.
            ServiceRequestData data = pool.Allocate();
            data.Set(type, starttime, timeouttime, killtime, failureHappyDelta);
            this.data.servicereqs.Add(data);
            Game.ctx.sim.support.AddNewTask(type, _entity.id, workhours);
        }

        public void ProcessServiceRequestCompletion(SupportTaskType type)
        {
            // Only the first match is removed, which is enough because there is one request per
            // type.
            for (int i = 0, count = data.servicereqs.Count; i < count; i++)
            {
                var req = data.servicereqs[i];
                if (req.type == type)
                {
                    data.servicereqs.RemoveAt(i);
                    ServiceRequestData.pool.Free(req);
                    return;
                }
            }
        }

        public void UpdateExpiredServiceRequests()
        {
            bool anyNewTimeouts = false;
            float simNow = Game.ctx.clock.elapsedSimSeconds;

            // The loop walks backwards so that RemoveAt does not skip entries.
            for (int i = data.servicereqs.Count - 1; i >= 0; i--)
            {
                ServiceRequestData request = data.servicereqs[i];

                bool canBeRemoved = simNow > request.killtime;
                bool timedOut = simNow > request.timeout;
                // lastcheck is compared before it is overwritten, so the timeout notice and flyout
                // fire once per request, on the first hourly check after the timeout.
                bool newTimeout = timedOut && request.lastcheck < request.timeout;
                request.lastcheck = simNow;

                if (!timedOut)
                {
                    continue;
                }
                if (timedOut && !canBeRemoved)
                {
                    anyNewTimeouts = anyNewTimeouts ? true : newTimeout;
                }

                if (newTimeout)
                {
                    Game.ctx.sim.support.OnTaskTimeout(request.type, _entity.id);
                    Game.ctx.hud.flyouts.MakeSimpleTextFlyout(_entity, Services.Loc.Get("ui.icon.unitsad"), Color.white, 1f, 30f);
                }

                // A killed request cancels its queued task and triggers a satisfaction refresh,
                // because its penalty goes away.
                if (canBeRemoved)
                {
                    RawExpireServiceRequestAt(i);
                    anyNewTimeouts = true;
                }
            }

            if (anyNewTimeouts)
            {
                UpdateSatisfaction(false);
            }
        }

        public void ForceExpireAllServiceRequestsOfType(SupportTaskType type)
        {
            for (int i = data.servicereqs.Count - 1; i >= 0; i--)
            {
                ServiceRequestData request = data.servicereqs[i];

                if (request.type == type)
                {
                    RawExpireServiceRequestAt(i);
                }
            }
        }

        /// <summary>
        /// The support task is cancelled before the record is freed to the pool, because the type
        /// is read from it.
        /// </summary>
        private void RawExpireServiceRequestAt(int i)
        {
            ServiceRequestData req = data.servicereqs[i];
            Game.ctx.sim.support.CancelNewTask(req.type, _entity.id);
            data.servicereqs.RemoveAt(i);
            ServiceRequestData.pool.Free(req);
        }

        public float ComputeServiceRequestPenalty()
        {
            float simNow = Game.ctx.clock.elapsedSimSeconds;

            float penalty = 0;

            for (int i = 0, count = data.servicereqs.Count; i < count; i++)
            {
                var request = data.servicereqs[i];
                // Every request past its timeout keeps adding its penalty until it is completed or
                // killed.
                if (simNow > request.timeout)
                {
                    penalty += request.failurepenalty;
                }
            }

            return penalty;
        }

        public void FindTimedOutRequests(ref HashSet<SupportTaskType> hashset)
        {
            float simNow = Game.ctx.clock.elapsedSimSeconds;

            for (int i = 0, count = data.servicereqs.Count; i < count; i++)
            {
                var request = data.servicereqs[i];
                if (simNow > request.timeout)
                {
                    hashset.Add(request.type);
                }
            }
        }

        private void UpdateUtilityNotifs()
        {
            if (!_entity.enabled)
            {
                return;
            }

            // "bad utility notifs" cover negative effects
            // "missing utility notifs" cover connection state (not being in the range of a pipe of a connected facility)

            if (config.needutilities == null)
            {
                return;
            }

            if (_entity.components.placement.NeedsToBeBuilt())
            {
                return;
            }

            if (Game.serv.globals.settings.cheats.ignoremodifiers)
            {
                return;
            }

            if (_entity.components.notif == null)
            {
                Logger.Error("Entity missing a notif component! " + _entity.GetUniqueName());
                return;
            }

            List<UtilityValuePair> configNeedUtilities = config.needutilities;
            List<UtilityValuePair> dataUtilities = data.utilities;
            for (int i = 0, count = configNeedUtilities.Count; i < count; i++)
            {
                var need = configNeedUtilities[i];

                // A utility with no claim counts as a claim of 0.
                var have = new UtilityValuePair() { type = need.type, value = 0f };

                int didFind = dataUtilities.IndexOfUtilityValuePair(need.type);

                if (didFind >= 0)
                {
                    have = dataUtilities[didFind];
                }

                bool hasLessPower = have.value < need.value;
                // A need of 0 never counts as missing a connection.
                bool notConnected = need.value > 0f && !IsConnectedToUtilities(need.type);

                ShowOrHideNotif(hasLessPower, need.type, InfrastructureManager.UTIL_MISSING_NOTIFS);

                ShowOrHideNotif(notConnected, need.type, InfrastructureManager.CONN_MISSING_NOTIFS);
            }
        }

        private void ShowOrHideNotif(bool shouldShow, RangeType rangeType, Dictionary<RangeType, NotifType> dict)
        {
            NotifType notifType = DictionaryUtil.FindOrDefault(dict, rangeType, NotifType.None);
            bool isNotifActive = _entity.components.notif.IsAdded(notifType);
            // The notif is toggled only when its state differs from the wanted one.
            if (shouldShow != isNotifActive)
            {
                _entity.components.notif.Toggle(notifType, shouldShow);
            }
        }

        public bool AreAllUtilityNeedsSatisfied()
        {
            List<UtilityValuePair> needs = config.needutilities;
            if (needs == null)
            {
                return true;
            }
            for (int i = 0, count = needs.Count; i < count; i++)
            {
                RangeType type = needs[i].type;
                if (!HasNeededUtility(type) || !IsConnectedToUtilities(type))
                {
                    return false;
                }
            }
            return true;
        }

        public void ForEachUtilityNotSatisfied(Action<RangeType> fn)
        {
            List<UtilityValuePair> needs = config.needutilities;
            if (needs == null)
            {
                return;
            }
            for (int i = 0, count = needs.Count; i < count; i++)
            {
                RangeType type = needs[i].type;
                if (!HasNeededUtility(type) || !IsConnectedToUtilities(type))
                {
                    fn(type);
                }
            }
        }

        public bool HasNeededUtility(RangeType type)
        {
            float need = GetUtilityNeeded(type);
            float have = GetUtilityClaimed(type);

            if (have >= need)
            {
                return true;
            }
            return false;
        }

        public bool IsConnectedToUtilities(RangeType type)
        {
            if (!_entity.enabled)
            {
                return false;
            }

            bool isConnected = IsConnectedToUtilitiesImpl(type);
            return isConnected;
        }

        private bool IsConnectedToUtilitiesImpl(RangeType type)
        {
            InfrastructureManager infra = Game.ctx.sim.infra;
            GridPos pos = _entity.components.placement.GetGridPosition();
            GridPos size = _entity.config.placement.size;

            GridPos p = pos;
            // The unit counts as connected if any footprint cell holds an active pipe of that
            // type.
            for (int y = pos.y, maxY = pos.y + size.y; y < maxY; y++)
            {
                p.y = y;
                for (int x = pos.x, maxX = pos.x + size.x; x < maxX; x++)
                {
                    p.x = x;
                    if (infra.DoesHaveActivePipe(type, p))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void ResetClaimedUtilities()
        {
            data.utilities.Clear();
        }

        public float GetUtilityNeeded(RangeType type)
        {
            if (config.needutilities != null)
            {
                for (int i = 0, count = config.needutilities.Count; i < count; i++)
                {
                    var u = config.needutilities[i];
                    if (u.type == type)
                    {
                        return config.needutilities[i].value;
                    }
                }
            }
            return 0;
        }

        public float GetUtilityClaimed(RangeType type)
        {
            var dataUtilities = data.utilities;
            for (int i = 0, count = dataUtilities.Count; i < count; i++)
            {
                var kvp = dataUtilities[i];
                if (kvp.type == type)
                {
                    return dataUtilities[i].value;
                }
            }

            return 0;
        }

        public void SetUtilityClaimed(RangeType type, float value)
        {
            bool added = false;
            List<UtilityValuePair> dataUtilities = data.utilities;
            for (int i = 0, count = dataUtilities.Count; i < count; i++)
            {
                if (!added)
                {
                    if (dataUtilities[i].type == type)
                    {
                        // Setting a value of 0 removes the entry rather than storing a zero, so
                        // data.utilities only holds non-zero claims.
                        if (value == 0.0)
                        {
                            dataUtilities.RemoveAt(i);
                        }
                        else
                        {
                            dataUtilities[i] = new UtilityValuePair() { type = type, value = value };
                        }
                        added = true;
                    }
                }
            }

            if (!added && value != 0)
            {
                dataUtilities.Add(new UtilityValuePair() { type = type, value = value });
                added = true;
            }

            // Any claim change makes the next second tick refresh both the notifs and
            // satisfaction.
            _needToRefreshUtilityNotifs = true;
        }

        private void MakeSpawnRequests(VisitorRequestConfig visitor)
        {
            var rng = _entity.data.ident.rng;

            // The alarm window is offset per unit, so the hour of day is checked again against the
            // window without the offset.
            if (!visitor.time.InsideInterval(Game.ctx.clock.currentHourOfDayF))
            {
                return;
            }

            if (_entity.components.placement.NeedsToBeBuilt())
            {
                return;
            }

            int count = visitor.GetHourlyCount();
            for (int i = 0; i < count; i++)
            {
                float prob = rng.GenerateFloat();
                if (prob < visitor.probability)
                {
                    Game.ctx.sim.spawners.RequestVisitor(new VisitorSpawnRequest(_entity.id, visitor.template));
                }
            }
        }

        /// <summary>
        /// These are shared scratch objects for every unit, used only inside TryProduceTrash. The
        /// bin list is cleared after each use.
        /// </summary>
        private static IRandom tmp_rand = new Xorshift();
        private static List<Entity> tmp_bins = new List<Entity>();

        public TrashTransferResult GetTrashResult(TrashType type)
        {
            List<TrashTransferResult> list = data.trashdelivery;
            // Trash types with no stored result read as Ok, and the list is filled out on demand.
            return list.GetWithAutofill((int)type, TrashTransferResult.Ok);
        }

        public void SetTrashResult(TrashType type, TrashTransferResult result)
        {
            List<TrashTransferResult> list = data.trashdelivery;
            list.SetWithAutofill((int)type, result, TrashTransferResult.Ok);
        }

        public bool DidTrashResultFail(TrashType type)
        {
            return GetTrashResult(type) != TrashTransferResult.Ok;
        }

        private void DoDailyTrashGeneration()
        {
            if (!_entity.enabled)
            {
                return;
            }

            // A residence with no residents makes no trash. Other kinds of unit always roll.
            if (_entity.components.residence != null && !_entity.components.residence.HasResidents)
            {
                return;
            }

            for (int i = 0, count = config.trashproduced.Count; i < count; i++)
            {
                CollectorConfig.Production p = config.trashproduced[i];
                float value = entity.data.ident.rng.GenerateFloat();
                if (value < p.probability)
                {
                    TryProduceTrash(p.item, p.amount);
                }
            }

            UpdateSatisfaction(false);
        }

        private void TryProduceTrash(TrashType type, int amount)
        {
            CollectorComponent.PopulateWithAvailableBins(_entity, type, tmp_bins);

            if (tmp_bins.Count > 1)
            {
                // The shuffle is seeded from the entity id, so a unit tries its bins in the same
                // order every day while the same bins are available.
                tmp_rand.Init((uint)_entity.id);
                tmp_rand.Shuffle(tmp_bins);
            }

            TrashTransferResult result = DidAnyBinConsumeTrash(type, amount, tmp_bins);
            tmp_bins.Clear();

            SetTrashResult(type, result);

            if (result != TrashTransferResult.Ok)
            {
                Game.ctx.hud.flyouts.MakeSimpleTextFlyout(_entity, Services.Loc.Get("ui.icon.unitsad"), Color.white, 1f, 30f);
            }
        }

        private TrashTransferResult DidAnyBinConsumeTrash(TrashType type, int amount, List<Entity> bins)
        {
            for (int i = 0, count = bins.Count; i < count; i++)
            {
                var bin = bins[i];

                if (bin.components.collector.TryConsumeTrash(type, amount))
                {
                    return TrashTransferResult.Ok;
                }
            }
            // NoUnitsAvailable means no bin was available at all. AllUnitsFull means every bin refused the trash.
            return bins.Count == 0 ? TrashTransferResult.NoUnitsAvailable : TrashTransferResult.AllUnitsFull;
        }
    }
}
