using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems.Events;
using Game.Util;
using MideTra.Utils;

namespace Game.Session.Sim
{
    public class SupportTaskManager : SubManager<SimManager>, ISaveLoadProvider
    {
        public SupportTaskPersistedData data = new SupportTaskPersistedData();

        private const int SUPPORT_TASK_PRUNING_HOUR = 2;

        private const int AUTORENOVATE_NIGHT_HOUR   = 22;

        
        private       List<Queue<SupportTask>>                              _waiting;
        private       Dictionary<int, SupportTask>                          _assigned;
        private       ObjectPool<SupportTask>                               _pool;
        private       Dictionary<SupportTaskType, List<string>>             _cacheTaskToPeepTemplates;
        private       Dictionary<string, List<string>>                      _cachePeepToSupportTemplates;
        private       Dictionary<string, List<SupportTaskType>>             _cacheTemplateToTaskList;
        public readonly float TUTORIAL_TASK_HOURS = 0.2f;
        private         List<SupportTask>                                   tmp_tasks = new(128);
        private static  List<Entity>                                        tmp_serviceslist = new();
        private static  List<int>                                           s_missing = new();
        private static List<int>               tmp_autoids = new();
        private static  List<string>                                        tmp_supportproviders = new();

        public void Initialize(SimManager manager)
        {
            _waiting = new List<Queue<SupportTask>>((int) SupportTaskType.MaxTaskType);
            for (int i = 0; i < (int) SupportTaskType.MaxTaskType; i++)
            {
                _waiting.Add(new Queue<SupportTask>());
            }
            _assigned = new Dictionary<int, SupportTask>();
            _pool = new ObjectPool<SupportTask>();
            _pool.Initialize();
            InitializeSupportTaskCaches();
            
            Game.ctx.clock.onDayChange.Add(OnDayChange);
            Game.ctx.clock.onHourChange.Add(OnHourChange);
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated);
        }

        public void Release()
        {
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnEntityCreated);
            Game.ctx.clock.onHourChange.Remove(OnHourChange);
            Game.ctx.clock.onDayChange.Remove(OnDayChange);
            
            DictionaryUtil.Clear(_cacheTaskToPeepTemplates);
            DictionaryUtil.Clear(_cachePeepToSupportTemplates);
            DictionaryUtil.Clear(_cacheTemplateToTaskList);
            
            _pool.Release();
            _pool = null;
            _assigned.Clear();
            _assigned = null;
            ListUtil.Clear(_waiting);
            _waiting = null;
        }

        /// <summary>
        /// Today's history becomes yesterday's and a fresh day begins before achievements read the
        /// daily service numbers.
        /// </summary>
        private void OnDayChange()
        {
            this.data.SwapAndReset();
            Game.serv.achievements.OnAfterDailyServiceUpdate();
        }

        private void OnHourChange()
        {
            int hour = Game.ctx.clock.currentHourOfDay;
            // Dead assigned tasks are pruned once per day at this hour.
            if (hour == SUPPORT_TASK_PRUNING_HOUR)
            {
                this.PruneDeadAssignedTasksForMissingEntities();
            }
            
            if (hour == AUTORENOVATE_NIGHT_HOUR)
            {
                this.AutoRenovate();
            }
        }

        /// <summary>
        /// Player-built service entities wipe both days of timeout history for the service they
        /// provide.
        /// </summary>
        public void OnEntityCreated(GameEvent gev)
        {
            Entity entity = Game.ctx.entityman.Find(gev.eid);
            if (entity != null)
            {
                SupportTaskType tasktype = FindSingleSupportTaskProvidedByService(entity.config);
                if (tasktype != SupportTaskType.None && SupportTask.IsTaskTypeService(tasktype))
                {
                    // the hope is that this caused the entity to arrive to fulfill the service, so clearing old timeouts
                    EraseRecordOfTimedOutRequests(tasktype);
                }
            }
        }

        /// <summary>
        /// Hotel rooms take their needs from the hotel manager and ignore the unit's own list.
        /// </summary>
        public List<ServiceRequestConfig> GetNeededServices(EntityTemplate config)
        {
            if (config.hotelroom != null)
            {
                return Game.ctx.sim.hotel.GetNeededServices(config);
            }
            return config.unit.needservices;
        }

        public bool IsAnyTaskWaiting(List<SupportTaskType> types)
        {
            for (int i = 0, n = types.Count; i < n; i++)
            {
                int t = (int) types[i];
                // Type values at or beyond MaxTaskType have no queue and are treated as nothing
                // waiting.
                if (t < (int) SupportTaskType.MaxTaskType && this._waiting[t].Count > 0)
                {
                    return true;
                } 
            }

            return false;
        }

        public bool DoesTaskExist(SupportTaskType type, int targetid)
        {
            int idx = (int) type;
            // Indexing with a type outside the queue range throws, unlike IsAnyTaskWaiting.
            foreach(SupportTask task in this._waiting[idx])
            {
                if (task.targetid == targetid)
                {
                    return true;
                }
            }
            foreach (SupportTask task in this._assigned.Values)
            {
                if (task.type == type && task.targetid == targetid)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddTaskIfNotStarted(SupportTaskType task, int targetid, float hours)
        {
            if (!DoesTaskExist(task, targetid))
            {
                AddNewTask(task, targetid, hours);
            }
        }

        public void AddNewTask(SupportTaskType type, int targetid, float hours)
        {
            // While a tutorial runs, task length is capped at TUTORIAL_TASK_HOURS, so a 3 hour
            // renovation takes 0.2 hours.
            if (Game.serv.tutorial.IsAnyRunning)
            {
                hours = Math.Min(hours, TUTORIAL_TASK_HOURS);
            }

            SupportTask task = _pool.Allocate();
            task.type = type;
            task.targetid = targetid;
            // Duration is kept in simulation seconds. Example: 2 hours become 2 *
            // SIM_SECONDS_PER_CALENDAR_HOUR.
            task.durationsec = hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
            this._waiting[(int)type].Enqueue(task);
            this.data.today.IncrementCount(SupportTaskHistory.TaskStatus.Added, type);
        }

        public bool IsTargetTaskWaiting(SupportTaskType type, int targetid)
        {
            // A targetid of 0 matches any waiting task of this type.
            return (int)type < _waiting.Count && _waiting[(int)type].Any((SupportTask task) => task.targetid == targetid || targetid == 0);
        }

        public bool IsTargetTaskAssigned(SupportTaskType type, int targetid)
        {
            // Only assigned tasks of the given type count; a targetid of 0 matches any target of
            // that type.
            return _assigned.Values.Any((SupportTask task) => task.type == type && (task.targetid == targetid || targetid == 0));
        }

        public bool IsTargetTaskAssignedOrWaiting(SupportTaskType type, int targetid)
        {
            return this.IsTargetTaskAssigned(type, targetid) || this.IsTargetTaskWaiting(type, targetid);
        }

        public void OnTaskTimeout(SupportTaskType type, int targetid)
        {
            this.data.today.IncrementCount(SupportTaskHistory.TaskStatus.TimedOut, type);
        }

        public bool CancelNewTask(SupportTaskType type, int targetid)
        {
            Queue<SupportTask> queue = this._waiting[(int)type];
            // The queue is copied into a list so one matching task can be removed from the middle
            // and the rest re-enqueued in their original order.
            tmp_tasks.AddRange(queue);
            bool found = false;
            for (int i = 0, n = tmp_tasks.Count; i < n; i++)
            {
                if (tmp_tasks[i].type == type && tmp_tasks[i].targetid == targetid)
                {
                    found = true;
                    // Only the first match is removed; duplicate tasks for the same target stay
                    // queued.
                    tmp_tasks.RemoveAt(i);
                    break;
                }
            }
            if (found)
            {
                queue.Clear();
                for (int i = 0, n = tmp_tasks.Count; i < n; i++)
                {
                    queue.Enqueue(tmp_tasks[i]);
                }
                
                this.data.today.IncrementCount(SupportTaskHistory.TaskStatus.Expired, type);
                
                // this counts as defunct more than timeout IMO, since it implies that the need is no longer there
                // and can therefore be cleared
            }
            // tmp_tasks is a shared instance buffer and must be empty on every return.
            tmp_tasks.Clear();
            return found;
        }

        public bool AssignWaitingTask(List<SupportTaskType> types, int workerid)
        {
            Entity worker = Game.ctx.entityman.Find(workerid);
            if (worker == null || worker.components.peep == null || worker.components.peep.CanPerformDeliveries() == false)
            {
                return false;
            }

            for (int i = 0, n = types.Count; i < n; i++)
            {
                if (TryAssignWaitingTask(types[i], workerid))
                {
                    return true;
                }
            }

            return false;
        }
        
        private bool TryAssignWaitingTask(SupportTaskType type, int workerid) 
        {
            Queue<SupportTask> queue = this._waiting[(int)type];
            this.PruneWaitingTasksForMissingEntities(queue);
            if (queue.Count == 0)
            {
                return false;
            }
            // Only the head is taken; PruneWaitingTasksForMissingEntities just ran, so the head's
            // target existed at that moment.
            SupportTask task = queue.Dequeue();
            task.workerid = workerid;
            // Dictionary.Add throws if this worker already holds a task, so callers must check
            // HasAssignedTask or unassign first.
            this._assigned.Add(workerid, task);
            return true;
        }

        public SupportTask GetAssignedTaskUnsafe(int workerid)
        {
            return this._assigned.FindOrNull(workerid);
        }

        public bool HasAssignedTask(int workerid)
        {
            return this._assigned.ContainsKey(workerid);
        }

        public bool UnassignTask(int workerid)
        {
            SupportTask task = this._assigned.FindOrNull(workerid);
            if (task == null)
            {
                return false;
            }
            this._assigned.Remove(workerid);
            task.workerid = 0;
            Queue<SupportTask> queue = this._waiting[(int) task.type];
            // The queue list is filled for every type in Initialize, and FillQueueFromList only
            // replaces entries with new queues.
            if (queue == null)
            {
                return false;
            }
            queue.Enqueue(task);
            return true;
        }

        public void FinishClaimedTask(Entity worker, bool success, bool retry)
        {
            SupportTask task = this._assigned.FindOrNull(worker.id);
            if (task == null)
            {
                Logger.Warning($"Failed to find assigned task for {worker.GetUniqueName()}");
                return;
            }
            this._assigned.Remove(worker.id);
            // On failure without retry the task leaves _assigned but is neither requeued nor
            // returned to the pool.
            if (success)
            {
                this.data.today.IncrementCount(SupportTaskHistory.TaskStatus.Completed, task.type);
                ProcessSuccess(worker, task);
                // The task goes back to the pool only after ProcessSuccess has read its type and
                // target.
                DestroyTask(task);
            }
            else if (retry)
            {
                // workerid is reset so a requeued task does not carry the previous worker's id
                // into its next assignment.
                task.workerid = 0;
                this._waiting[(int) task.type].Enqueue(task);
            }
        }

        private void DestroyTask(SupportTask task)
        {
            _pool.Free(task);
        }

        private void ProcessSuccess(Entity worker, SupportTask task)
        {
            Entity target = Game.ctx.entityman.Find(task.targetid);
            if (target == null || worker == null)
            {
                return;
            }
            switch (task.type)
            {
                case SupportTaskType.TaskRepair:
                    target.components.placement.Unbreak();
                    break;
                case SupportTaskType.TaskBuild:
                case SupportTaskType.TaskBuildWall:
                    target.components.placement.FinishBuilding();
                    break;
                case SupportTaskType.TaskRemove:
                    target.components.trash.FinishRubbleRemoval();
                    break; 
                case SupportTaskType.TaskRenovate:
                    target.components.unit.SetGrime(0.0f);
                    break;
                case SupportTaskType.TaskTrashCollect:
                    target.components.collector.FinishTrashDeliverTask(worker);
                    break;
                case SupportTaskType.TaskTrashDestroy:
                    target.components.collector.FinishTrashDestroyTask(worker);
                    break;
                case SupportTaskType.ServiceHotelHousekeeping:
                    Game.ctx.sim.hotel.SetRoomClean(target);
                    this.ProcessServiceDeliverySuccess(worker, target, task);
                    break;
                default:
                    this.ProcessServiceDeliverySuccess(worker, target, task);
                    break;
            }
        }
        
        private void ProcessServiceDeliverySuccess(Entity worker, Entity target, SupportTask task)
        {
            if (target == null || target.config.unit == null)
            {
                Logger.Error("Task target must be a unit: " + target);
                return;
            }
            var peep = worker.components.peep;
            Entity workplace = peep.FindWorkplace();
            if (workplace == null)
            {
                Logger.Error("Can't find workplace for " + worker.GetUniqueName());
                return;
            }

            target.components.unit.ProcessServiceRequestCompletion(task.type);
            if (workplace.components.service != null)
            {
                workplace.components.service.PayForVisit(worker);
            }
        }

        /// <summary>
        /// With the default threshold of 3, four timeouts in the selected days are needed, for
        /// example 2 yesterday plus 2 today with both flags set.
        /// </summary>
        public bool IsServiceNeededAndTimedOut(SupportTaskType type, bool yesterday, bool today, int threshold = 3)
        {
            int nYest = this.data.yesterday.GetCount(SupportTaskHistory.TaskStatus.TimedOut, type);
            int nToday = this.data.today.GetCount(SupportTaskHistory.TaskStatus.TimedOut, type);

            // Each flag decides whether that day's timeouts count, so passing both as false always
            // gives false.
            int n = (yesterday ? nYest : 0) + (today ? nToday : 0);
            return n > threshold;
        }

        public bool IsServiceUnitAvailable(SupportTaskType type)
        {
            this.FindSupportTaskProviderEntities(type, tmp_serviceslist);
            bool avail = tmp_serviceslist.Count > 0;
            tmp_serviceslist.Clear();
            return avail;
        }
        
        public void EraseRecordOfTimedOutRequests(SupportTaskType type)
        {
            this.data.yesterday.ClearCount(SupportTaskHistory.TaskStatus.TimedOut, type);
            this.data.today.ClearCount(SupportTaskHistory.TaskStatus.TimedOut, type);
        }
        
        private void PruneWaitingTasksForMissingEntities(Queue<SupportTask> queue)
        {
            EntityManager em = Game.ctx.entityman;
            // Pruning stops at the first live target, so dead targets further back stay queued
            // until they reach the head.
            while (queue.Count > 0)
            {
                SupportTask task = queue.Peek();
                Entity ent = em.Find(task.targetid);
                if (ent != null)
                {
                    break;
                }
                queue.Dequeue();
                this.DestroyTask(task);
            }
        }
        
        private void PruneDeadAssignedTasksForMissingEntities()
        {
            EntityManager em = Game.ctx.entityman;
            // Ids are gathered into s_missing first because removing from _assigned while
            // enumerating its keys would throw.
            foreach (int workerid in this._assigned.Keys)
            {
                if (em.Find(workerid) == null)
                {
                    s_missing.Add(workerid);
                }
            }
            foreach (int workerid in s_missing)
            {
                SupportTask task = this._assigned[workerid];
                this._assigned.Remove(workerid);
                this.DestroyTask(task);
            }
            s_missing.Clear();
        }

        public void SetAutoRenovate(bool value)
        {
            this.data.autorenovate = value;
        }

        public Money GetRenovationCost(Entity entity)
        {
            GridPos size = entity.config.placement.size;
            int cost = (int) Game.serv.globals.settings.economy.renovateTileCost.Evaluate();
            // Cost grows with footprint area. Example: a tile cost of 50 on a 4x2 unit gives 400.
            return (Money) (cost * size.x * size.y);
        }

        public enum RenovationTargetType
        {
            SingleTenant,
            Offices,
            Restaurants,
            Retail,
            Apartments,
            HotelRooms,
            All,
            Auto
        }

        // Tallies the total renovation cost for all units that are eligible
        public void CountNeedingRenovation(RenovationTargetType type, out Money cost, ref List<int> ids)
        {
            ids.Clear();
            cost = (Money) 0;
            Dictionary<int, Entity>.ValueCollection values = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values;
            foreach (Entity entity in values)
            {
                // Units already holding a renovation task, waiting or assigned, are left out so
                // they are not charged twice.
                if (!entity.data.unit.isGrimeEnoughToRenovate || this.DoesTaskExist(SupportTaskType.TaskRenovate, entity.id))
                {
                    continue;
                }
                bool valid = false;
                switch (type)
                {
                    case RenovationTargetType.All:
                        valid = true;
                        break;
                    case RenovationTargetType.Apartments:
                        valid = entity.config.residence != null;
                        break;
                    case RenovationTargetType.Offices:
                        valid = entity.config.office != null;
                        break;
                    case RenovationTargetType.Restaurants:
                        valid = entity.config.service != null && entity.config.service.servicetype == ScoringType.Restaurant;
                        break;
                    case RenovationTargetType.Retail:
                        valid = entity.config.service != null && entity.config.service.servicetype == ScoringType.Retail;
                        break;
                    case RenovationTargetType.HotelRooms:
                        valid = entity.config.hotelroom != null;
                        break;
                    // SingleTenant and Auto select nothing here; they are only used with
                    // StartRenovate, which receives explicit ids.
                    default:
                        break;
                }
                if (!valid)
                {
                    continue;
                }
                cost += GetRenovationCost(entity);
                ids.Add(entity.id);
            }
        }

        public void StartRenovate(Entity entity)
        {
            int type = (int) RenovationTargetType.SingleTenant;
            // A new list is made on each call rather than reusing a shared buffer.
            List<int> ids = new List<int>();
            ids.Add(entity.id);
            this.StartRenovate((RenovationTargetType) type, ids, entity);
        }

        public void StartRenovate(RenovationTargetType type, List<int> eids, Entity flyoutTarget = null)
        {
            Money cost = (Money) 0;
            for (int i = 0; i < eids.Count; i++)
            {
                Entity entity = Game.ctx.entityman.Find(eids[i]);
                // Ids of entities that no longer exist are skipped and add nothing to the cost.
                if (entity != null)
                 {
                    Game.ctx.sim.support.AddNewTask(SupportTaskType.TaskRenovate, eids[i], 3f);
                    cost += this.GetRenovationCost(entity);
                }
            }
            if (flyoutTarget != null)
            {
                // The flyout target only changes how the charge is displayed; the amount is the
                // same as without it.
                Game.ctx.sim.player.DoAdd(cost, Reason.Renovations, flyoutTarget);
            }
            else
            {
                Game.ctx.sim.player.DoAdd(cost, Reason.Renovations);
            }
            Game.serv.achievements.OnAfterRenovateStarted(type == RenovationTargetType.All);
        }

        private void AutoRenovate()
        {
            if (!this.data.autorenovate)
            {
                return;
            }

            // The list is static and shared, so it is cleared before use in case an earlier pass
            // left entries behind.
            tmp_autoids.Clear();
            // The per-tile cost is evaluated once per night and reused for every unit, so all
            // units in one pass are priced the same.
            int renoEachCost = (int) Game.serv.globals.settings.economy.renovateTileCost.Evaluate();
            // If even a single tile is unaffordable the whole pass is abandoned before the unit
            // scan.
            if (!Game.ctx.sim.player.CanSpend((Money) renoEachCost))
            {
                return;
            }

            Money cash = Game.ctx.sim.player.cash;
            Money costForall = (Money) 0;
            Dictionary<int, Entity> list = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe();
            foreach (Entity unit in list.Values)
            {
                if (!unit.data.unit.isGrimeEnoughToRenovate || this.DoesTaskExist(SupportTaskType.TaskRenovate, unit.id))
                {
                    continue;
                }
                GridPos size = unit.config.placement.size;
                int renoCost = renoEachCost * size.x * size.y;
                // Adding cost moves cash toward zero only if renovation costs are negative Money
                // values, the same sign passed to DoAdd in StartRenovate. Example: cash 500, tile
                // cost -50, a 2x3 unit costs -300; with -300 already committed, 500 - 600 is below
                // zero, so the unit is skipped.
                if (cash + (costForall + (Money) renoCost) < (Money) 0)
                {
                    continue;
                }
                costForall += (Money) renoCost;
                tmp_autoids.Add(unit.id);
            }
            if (tmp_autoids.Count > 0)
            {
                string name = Loc.GetPluralized("ui.unitinfo.ren.ticker", tmp_autoids.Count, "num", tmp_autoids.Count, "amount", Loc.Money(costForall));
                Game.ctx.hud.tickers.Add(new global::Game.UI.Session.HUD.TickerEntryText(name, 10f));
                // StartRenovate looks each id up again and adds the tasks, so the ticker total and
                // the charged total match only while the entities still exist.
                this.StartRenovate(RenovationTargetType.Auto, tmp_autoids);
                tmp_autoids.Clear();
            }
        }
        
        public int GetServiceCountExceptBuilding()
        {
            // Counts yesterday's completions only, leaving out building, wall building and rubble
            // removal.
            int n = this.data.yesterday.GetCountForAllTaskTypes(SupportTaskHistory.TaskStatus.Completed);
            int b = this.data.yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, SupportTaskType.TaskBuild);
            int bw = this.data.yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, SupportTaskType.TaskBuildWall);
            int r = this.data.yesterday.GetCount(SupportTaskHistory.TaskStatus.Completed, SupportTaskType.TaskRemove);
            return n - (b + bw + r);
        }

        /// <summary>
        /// Two-step lookup from task type to worker templates to the workplace templates that
        /// employ them. The output list is cleared first and returned for chaining.
        /// </summary>
        public List<string> FindSupportTaskProviderTemplates(SupportTaskType type, List<string> output)
        {
            output.Clear();
            List<string> peeps = this._cacheTaskToPeepTemplates.FindOrNull(type);
            if (peeps == null)
            {
                return output;
            }
            foreach (string peep in peeps)
            {
                List<string> units = this._cachePeepToSupportTemplates.FindOrNull(peep);
                if (units != null)
                {
                    output.AddRange(units);
                }
            }
            return output;
        }
        
        public List<Entity> FindSupportTaskProviderEntities(SupportTaskType type, List<Entity> output)
        {
            // A shared static buffer is used; it is cleared afterward so later callers start
            // empty.
            this.FindSupportTaskProviderTemplates(type, tmp_supportproviders);
            output.Clear();
            foreach (string tt in tmp_supportproviders)
            {
                var set = Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(tt);
                if (set != null)
                {
                    output.AddRange(set);
                }
            }
            tmp_supportproviders.Clear();
            return output;
        }

        private static List<string> GetServiceWorkerTemplatesOrNull(EntityTemplate tmpl)
        {
            // Only workplace-type services that have a workplace config can employ support
            // workers.
            if (tmpl.service != null && tmpl.service.servicetype == ScoringType.Workplace && tmpl.workplace != null)
            {
                return tmpl.workplace.workertemplates;
            }
            return null;
        }

        public SupportTaskType FindSingleSupportTaskProvidedByService(EntityTemplate tmpl)
        {
            List<SupportTaskType> types = this._cacheTemplateToTaskList.FindOrNull(tmpl.template);
            if (types == null || types.Count == 0)
            {
                return SupportTaskType.None;
            }
            // Only the first type is returned when several exist; the order follows HashSet.ToList
            // and is not defined.
            if (types.Count != 1)
            {
                Logger.Warning("Got more than one service type for some npc attached to " + tmpl.template);
            }
            return types[0];
        }

        public List<SupportTaskType> FindAllProvidedSupportTasksUnsafe(EntityTemplate tmpl)
        {
            return this._cacheTemplateToTaskList.FindOrNull(tmpl.template);
        }

        private void InitializeSupportTaskCaches()
        {
            // Add on these caches appends to a per-key list through a project extension; this is
            // assumed from the value type, since a plain Dictionary.Add would throw on repeat
            // keys.
            this._cacheTaskToPeepTemplates = new Dictionary<SupportTaskType, List<string>>(new SupportTaskTypeEqualityComparer());
            this._cachePeepToSupportTemplates = new Dictionary<string, List<string>>();
            this._cacheTemplateToTaskList = new Dictionary<string, List<SupportTaskType>>();
            
            var peeps = Game.ctx.entityman.FindTemplatesWithConfig<PeepConfig>();
            foreach (var peep in peeps.Where(tmpl => tmpl.peep.tasktypes != null))
            {
                foreach(var tt in peep.peep.tasktypes)
                {
                    this._cacheTaskToPeepTemplates.Add(tt, peep.template);
                }
            }
            
            var units = Game.ctx.entityman.FindTemplatesWithConfig<ServiceConfig>();
            var served = units.Where(tmpl => GetServiceWorkerTemplatesOrNull(tmpl) != null);
            foreach(var entity in served)
            {
                foreach(var serv in entity.workplace.workertemplates)
                {
                    this._cachePeepToSupportTemplates.Add(serv, entity.template);
                }
            }
            // The served sequence is lazy and runs again here, filtering the templates a second
            // time.
            foreach (var entity in served)
            {
                var supportTypes = new HashSet<SupportTaskType>(new SupportTaskTypeEqualityComparer());
                foreach(var serv in entity.workplace.workertemplates)
                {
                    EntityTemplate t = Game.ctx.entityman.FindTemplate(serv);
                    if (t == null)
                    {
                        Logger.Error($"Can't find worker template {serv} in unit {entity.template}");
                        continue;
                    }
                    if (t.peep != null && t.peep.tasktypes != null)
                    {
                        foreach(var h in t.peep.tasktypes)
                        {
                            supportTypes.Add(h);
                        }
                    }
                }
                // Duplicate task types from several workers are merged through the HashSet.
                this._cacheTemplateToTaskList[entity.template] = supportTypes.ToList();
            }
        }
        
        
        /// <summary>
        /// Empty queues are skipped unless asked for, so Save writes keys only for non-empty types.
        /// </summary>
        private ArrayList WaitQueueToList(SupportTaskType type, bool serializeWhenEmpty)
        {
            Queue<SupportTask> queue = this._waiting[(int) type];
            if (queue.Count > 0 || serializeWhenEmpty)
            {
                return new ArrayList(queue.ToList());
            }
            return null;
        }

        private ArrayList AssignedToList()
        {
            return new ArrayList(this._assigned.Values.ToList());
        }

        private void FillQueueFromList(SupportTaskType type, ArrayList tasks)
        {
            Queue<SupportTask> queue = new Queue<SupportTask>(tasks.Count);
            // The queue is replaced rather than cleared; a null ArrayList from a failed cast makes
            // tasks.Count throw.
            this._waiting[(int) type] = queue;
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i] is SupportTask task)
                {
                    queue.Enqueue(task);
                }
                else
                {
                    Logger.Warning("Unexpected queued task object: " + tasks[i]);
                }
            }
        }

        private void FillAssignedFromList(ArrayList tasks)
        {
            // Assigned tasks are keyed by their saved workerid; duplicate ids in save data make
            // Add throw.
            this._assigned.Clear();
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i] is SupportTask task)
                {
                    this._assigned.Add(task.workerid, task);
                }
                else
                {
                    Logger.Warning("Unexpected assigned task object: " + tasks[i]);
                }
            }
        }

        public Hashtable Save()
        {
            Hashtable ht = new Hashtable();
            for (int i = 0; i < (int) SupportTaskType.MaxTaskType; i++)
            {
                SupportTaskType type = (SupportTaskType) i;
                ArrayList list = this.WaitQueueToList(type, false);
                if (list != null)
                {
                    // Keys are lowercased enum names, so renaming an enum member breaks loading of
                    // that queue.
                    string key = type.ToString().ToLowerInvariant();
                    ht[key] = Game.serv.serializer.Serialize(list);
                }
            }
            ht["_assigned"] = Game.serv.serializer.Serialize(this.AssignedToList());
            ht["_data"] = Game.serv.serializer.Serialize(this.data);
            return ht;
        }

        public void Load(Hashtable data)
        {
            // Each part loads only when its key is present, so a missing key keeps the state
            // already in memory.
            if (data.ContainsKey("_data"))
            {
                this.data = Game.serv.serializer.Deserialize<SupportTaskPersistedData>(data["_data"]);
            }
            if (data.ContainsKey("_assigned"))
            {
                this.FillAssignedFromList(Game.serv.serializer.Deserialize(data["_assigned"]) as ArrayList);
            }
            for (int i = 0; i < (int) SupportTaskType.MaxTaskType; i++)
            {
                SupportTaskType type = (SupportTaskType) i;
                // None is never loaded from a save, even if a key for it exists.
                if (type != SupportTaskType.None) // don't try to load the None type
                {
                    string key = type.ToString().ToLowerInvariant();
                    if (data.ContainsKey(key))
                    {
                        this.FillQueueFromList(type, Game.serv.serializer.Deserialize(data[key]) as ArrayList);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps items to strings through an int key and keeps the first result for each key, so items
    /// sharing a key share one cached string.
    /// </summary>
    public class ItemToNameCache<E>
    {
        private Func<E, int>           _keyfn;
        private Func<E, string>        _valfn;
        private Dictionary<int, string> _cache = new Dictionary<int, string>();

        public ItemToNameCache(Func<E, int> toKeyFn, Func<E, string> toValueFn)
        {
            this._keyfn = toKeyFn;
            this._valfn = toValueFn;
        }

        /// <summary>
        /// Entries are never evicted; a later change in the value function is not seen for keys
        /// already cached.
        /// </summary>
        public string ToCachedString(E item)
        {
            int id = this._keyfn.Invoke(item);
            if (this._cache.TryGetValue(id, out string desc))
            {
                return desc;
            }
            desc = this._valfn.Invoke(item);
            this._cache[id] = desc;
            return desc;
        }
    }

}
