using System;
using System.Collections.Generic;
using Game.AI;
using Game.AI.Actions;
using Game.Components;
using Game.Entities;
using Game.Entities.Config;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Services.Settings;
using Game.Systems;
using Game.Systems.Events;
using Game.UI.Session;
using Game.Util;
using MideTra.AI;
using MideTra.Math;
using UnityEngine;
using Action = MideTra.AI.Action;

namespace Game.Session.Entities.Components {

    /// <summary>
    /// A peep is a town resident, worker, or visitor.
    /// </summary>
    public class PeepComponent : BaseComponent {

        public bool ShowDebug = false;

        private PeepType _type = PeepType.NotYetComputed;

        private Entity _cart = null;

        /// <summary>
        /// Scratch lists shared by all instances to avoid allocating on each call; each is cleared
        /// after use, so nothing stored in them survives between calls.
        /// </summary>
        private static List<string> tmp_tasks = new List<string>();
        private static List<GameScript> tmp_scripts = new List<GameScript>();
        private static List<ScheduleOneshot> tmp_oneshots = new List<ScheduleOneshot>();


        /// <summary>
        /// The outer index is the Gender value and the inner index is the PeepAnim value, so both
        /// lists have to stay in the enum's order. The extra empty entry at the end of the male
        /// list makes it one longer than the female list.
        /// </summary>
        public static readonly List<List<string>> PeepAnimMap = new List<List<string>>() {
            new List<string> {
                "default-m",
                "stand-r-m",
                "stand-l-m",
                "walk-r-m",
                "walk-l-m",
                "eat-m",
                "work-r-m",
                "work-l-m",
                "work-f-m",
                "unhappy-m",
                "warning-m",
                "dotask-m",
                "shop-m",
                "work-b-m",
                "stairs-r-m",
                "stairs-l-m",
                "deliver-r-m",
                "deliver-l-m",
                "deliver-stairs-r-m",
                "deliver-stairs-l-m",
                "escalator-r-m",
                "escalator-l-m",
                "deliver-b-m",
                ""
            },
            new List<string> {
                "default-f",
                "stand-r-f",
                "stand-l-f",
                "walk-r-f",
                "walk-l-f",
                "eat-f",
                "work-r-f",
                "work-l-f",
                "work-f-f",
                "unhappy-f",
                "warning-f",
                "dotask-f",
                "shop-f",
                "work-b-f",
                "stairs-r-f",
                "stairs-l-f",
                "deliver-r-f",
                "deliver-l-f",
                "deliver-stairs-r-f",
                "deliver-stairs-l-f",
                "escalator-r-f",
                "escalator-l-f",
                "deliver-b-f"
            }
        };


        /// <summary>
        /// Every day each person's happiness regresses further back to the mean.
        /// </summary>
        public readonly float DAILY_HAPPINESS_MULTIPLIER = 0.7f;

        public string DebugCurrentScript = string.Empty;

        public PeepComponent() {}

        public PeepConfig config => _baseConfig as PeepConfig;

        public PeepData data => _entity.data.peep;

        public override void OnAfterCreated(Entity entity, BaseConfig config) {
            base.OnAfterCreated(entity, config);

            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnEntityDeleted);
        }

        public override void OnAfterEntityAdded(bool loaded) {
            base.OnAfterEntityAdded(loaded);

            // A loaded peep keeps its saved decision time; only a new peep starts its schedule
            // clock now.
            if (!loaded) {
                ResetLastDecisionTime();
            }

            if (config.hasCart) {
                InitializeCart();
            }

            RefreshSpritePalette();
        }

        public override void OnBeforeEntityRemoved(bool shutdown) {
            // On shutdown the service regulars counts and the support task assignments are being
            // torn down as well, so they are left alone.
            if (!shutdown) {
                // Tasks are copied out first because RemoveCurrentFavorite changes faves while it
                // runs.
                data.faves.CopyTasksInto(tmp_tasks);
                for (int i = 0, n = tmp_tasks.Count; i < n; i++) {
                    RemoveCurrentFavorite(tmp_tasks[i]);
                }
                tmp_tasks.Clear();
                if (Game.ctx.sim.support.HasAssignedTask(_entity.id)) {
                    Game.ctx.sim.support.UnassignTask(_entity.id);
                }
            }
            if (_cart != null) {
                ReleaseCart();
            }
            base.OnBeforeEntityRemoved(shutdown);
        }

        public override void OnBeforeDestroyed() {
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnEntityDeleted);
            base.OnBeforeDestroyed();
        }

        /// <summary>
        /// If target is null it means we can't get to targetpos because it's this.GetGridPos() was
        /// not found in the grid or it was not reachable.  Either way.  Sadface.
        /// </summary>
        public void OnNavigationFail(GridCell target, GridPosF targetpos) {
            // The offset places the flyout inside the target cell rather than at its corner.
            GridPosF pos = target == null ? targetpos : ((GridPosF)target.pos).Add(0.5f, 0.3f);
            // No message is shown for a target cell without floor, except in the editor.
            if (target == null || target.hasFloor || Game.settings.isEditor) {
                string loc = isUsingCart ? "ui.pathfail.cart" : "ui.pathfail";
                Game.ctx.hud.flyouts.MakeSimpleTextFlyout(pos, Loc.Get(loc), Color.white, 3f, 10f);
                OneTimeHintUtil.ShowHint("hints.peep.pathing", pos);
            }
            // Recovery runs whether or not a message was shown.
            if (IsOutOfRightBounds()) {
                ResetToRightBounds();
            }
            if (IsFloating()) {
                ResetFloaterToTheGround();
            }
        }

        public bool IsOutOfRightBounds() {
            var pos = _entity.data.placement.gridpos;
            var cell = Game.ctx.board.grid.FindGridCellOrNull(_entity);
            // A peep counts as out of bounds only when it is past the right edge and also has no
            // grid cell.
            return cell == null && pos.x >= Game.ctx.board.grid.mapright;
        }

        public void ResetToRightBounds() {
            var pos = _entity.data.placement.gridpos;
            // mapright is exclusive, so mapright - 1 is the last valid column.
            pos.x = MathUtil.Clamp(pos.x, Game.ctx.board.grid.mapleft, Game.ctx.board.grid.mapright - 1);
            pos.y = 0;
            _entity.data.placement.gridpos = pos;
            // Placement is written directly and the running script is aborted so it cannot keep
            // walking from the old position.
            _entity.components.script.Abort(true);
        }

        public bool IsFloating() {
            var cell = Game.ctx.board.grid.FindGridCellOrNull(_entity);
            return cell != null && cell.pos.y != 0 && !cell.hasFloor;
        }

        public void ResetFloaterToTheGround() {
            var pos = _entity.data.placement.gridpos;
            pos.y = 0;
            _entity.components.placement.MoveGrid(pos);
            _entity.components.script.Abort(false);
        }

        private void InitializeCart() {
            _cart = Game.ctx.entityman.CreateByName(config.cart);
        }

        private void ReleaseCart() {
            Game.ctx.entityman.DestroyEntity(_cart, true);
            _cart = null;
        }

        public bool isUsingCart { get; private set; }
        public void SetUsingCart(bool showCart) {
            // The cart animation is refreshed only when the flag changes.
            bool isAlreadySame = showCart == isUsingCart;
            isUsingCart = showCart;
            if (!isAlreadySame) {
                UpdateCartAnimation();
            }
        }

        public void SetPeepAndCartVisibility(VisibilityConstraint constraint, bool visible) {
            _entity.components.sprite.SetVisibility(constraint, visible);
            if (_cart != null) {
                _cart.components.sprite.SetVisibility(constraint, visible);
            }
        }

        private void UpdateCartAnimation() {
            if (_cart == null) {
                return;
            }
            string peepAnim = _entity.components.sprite.GetAnimation();
            // The cart is shown only for peep animations it also defines, such as walking; any
            // other animation hides it.
            bool show = _cart.config.sprite.HasAnimationEntryNamed(peepAnim);
            var cartSprite = _cart.components.sprite;
            if (show) {
                cartSprite.SetVisibility(VisibilityConstraint.FollowerSprite, true);
                cartSprite.SetAnimation(peepAnim);
            }
            else {
                cartSprite.SetVisibility(VisibilityConstraint.FollowerSprite, false);
            }
        }

        private void UpdateCartPosition() {
            if (_cart == null) {
                return;
            }
            var pos = _entity.components.sprite.GetAnimationPosition();
            _cart.components.sprite.MoveAnimation(pos);
        }

        // See if the peep already has a favorite.
        public int FindCurrentFavoriteForTask(string task) {
            return entity.data.peep.faves.Get(task);
        }

        // Usually used by ServiceComponent to notify the peep "yo I'm good at your task"
        public void TryAddAsFavoriteIfAppropriate(string task, Entity entity) {
            var currid = data.faves.Get(task);
            // Returning early keeps the service's regulars count from being incremented twice.
            if (currid == entity.id) {
                return; // Already a match.
            }
            if (IsAPossibleFavoriteForThisPeep(entity, task)) {
                // The old favourite's regulars count is decremented before the new one is counted,
                // so every peep adds to exactly one regular per task.
                RemoveCurrentFavorite(task);
                data.faves.Set(task, entity.id);
                if (entity.components.service != null) {
                    entity.components.service.UpdateRegulars(1);
                }
            }
        }

        // Called by ServiceComponent to tell the peep when they rated this service poorly.
        public void TryRemoveSpecificFavorite(string task, int expected) {
            int currid = data.faves.Get(task);
            // An id of 0 means no favourite. The expected check keeps a stale poor rating from
            // removing a newer favourite.
            if (currid != 0 && currid == expected) {
                RemoveCurrentFavorite(task);
            }
        }

        public void RemoveCurrentFavorite(string task) {
            var currid = data.faves.Get(task);
            if (currid != 0) {
                var curr = Game.ctx.entityman.Find(currid);
                if (curr != null && curr.components.service != null) {
                    curr.components.service.UpdateRegulars(-1);
                }
                data.faves.Remove(task);
            }
        }

        private void OnEntityDeleted(GameEvent gev) {
            int id = gev.eid;
            // An event id of 0 does not name an entity, so there is nothing to remove.
            if (id == 0) {
                return;
            }
            // Only the peep's own map is cleaned here; regulars counts are not decremented, since
            // the service entity itself is gone.
            data.faves.CopyTasksWithId(tmp_tasks, id);
            data.faves.RemoveAll(tmp_tasks);
            tmp_tasks.Clear();
        }

        private bool IsAPossibleFavoriteForThisPeep(Entity unit, string task) {
            if (unit == null || unit.config.unit == null) {
                return false;
            }
            var taglist = unit.config.unit.tags;
            if (taglist == null) {
                return false; // No tags to match on.
            }
            var workplace = FindWorkplace();
            var apartm = FindApartment();
            // A peep with neither a workplace nor a home has no preference lists to match against.
            if (workplace == null && apartm == null) {
                return false;
            }
            bool match = false;
            if (!match) {
                var t = FindWorkplace();
                // A service qualifies when any of its tags appears in the workplace's or the
                // home's favrestaurants list; the workplace is checked first.
                match = t != null && t.config.unit.favrestaurants != null && t.config.unit.favrestaurants.ContainsAtLeastOneOf(taglist);
            }
            if (!match) {
                var t = FindApartment();
                match = t != null && t.config.unit.favrestaurants != null && t.config.unit.favrestaurants.ContainsAtLeastOneOf(taglist);
            }
            return match;
        }

        private void RandomizeColorPalette() {
            var colors = _entity.config.sprite.colors;
            if (colors == null) {
                Logger.Warning("Entity missing color palette: " + _entity.GetUniqueName());
                return;
            }
            IRandom rng = _entity.data.ident.rng;
            // Skin index is drawn first because the hair draw below is scaled by it.
            data.palette[0] = (byte)rng.Generate(colors.r); // skin is completely random
            // Maps skin 0..255 onto a hair scale of 0.5..1.0; skin 0 gives 0.5, skin 255 gives
            // 1.0, so a skin of 128 halves the hair roll to about 75% of its range.
            float percentTan = 0.5f + data.palette[0] / 255f * 0.5f;
            data.palette[1] = (byte)Math.Floor(rng.Generate(colors.g) * percentTan); // adjust hair by skin tone
            data.palette[2] = (byte)rng.Generate(colors.b); // clothing is completely random
            // The last slot packs section and gender: section 3 gives 246 for F and 247 for M, so
            // each section owns two consecutive indices counting up from 240.
            data.palette[3] = (byte)(240 + colors.section * 2 + (entity.data.peep.gender == Gender.F ? 0 : 1));
        }

        public void RefreshSpritePalette(bool randomize = false) {
            if (randomize) {
                RandomizeColorPalette();
            }
            entity.components.sprite.SetColorPaletteIndices(data.palette);
        }

        public void Update() {
            if (_entity == null || !_entity.initialized) {
                return;
            }
            if (!_entity.components.script.IsScriptRunning) {
                PickFromSchedule();
                DebugPrintState();
            }
            // Hourly and daily work run only on the frame where the clock crossed the boundary, so
            // each happens once per hour or day.
            if (Game.ctx.clock.DidHourChangeOnLastFrame()) {
                DoHourlyUpdate();
                DoHourlyMemoryExpiration();
            }
            if (Game.ctx.clock.DidDayChangeOnLastFrame()) {
                DoDailyUpdate();
            }
        }

        private void DoHourlyUpdate() {
            _entity.data.peep.happiness.Update();
        }

        private void DoDailyUpdate() {
            // The goal decays, and the hourly Update moves happiness toward it.
            _entity.data.peep.happiness.SetGoal(_entity.data.peep.happiness.goal * DAILY_HAPPINESS_MULTIPLIER);
        }

        private void PickFromSchedule() {
            ScheduleDefinition def = config.schedule == null ? null : ScheduleManager.settings.FindSchedule(config.schedule);
            if (config.schedule == null) {
                Logger.Warning("Missing schedule for: " + _entity.GetUniqueName());
            }
            else if (def == null) {
                Logger.Warning("Missing schedule named " + config.schedule + " for peep " + _entity.GetUniqueName());
            }
            // Turns the elapsed sim seconds of the previous decision into an hour of day in 0..24,
            // so it compares directly with currentHourOfDayF in the oneshot and block lookups.
            float lasthour = _entity.data.peep.lastdec / GameClock.SIM_SECONDS_PER_CALENDAR_HOUR % 24f;
            MakeDecision(def, lasthour);
            // Stamped after the decision so the next call looks for oneshots from this moment
            // forward and skips the ones just handled.
            ResetLastDecisionTime();
        }

        private void ResetLastDecisionTime() {
            _entity.data.peep.lastdec = Game.ctx.clock.elapsedSimSeconds;
        }

        private void MakeDecision(ScheduleDefinition def, float lasthour) {
            tmp_scripts.Clear();
            bool success = false;
            if (def != null) {
                // Short-circuit order sets priority: lifetime scripts win over oneshots, and
                // oneshots win over the regular time block, so only one source fills the list per
                // decision.
                success = MakeLifetimeScript(def, tmp_scripts) ||
                          MakeOneshotDecision(def, lasthour, tmp_scripts) ||
                          MakeBlockDecision(def, lasthour, tmp_scripts);
            }
            // A true result with an empty list is still treated as failure, since a script source
            // can report success while adding nothing.
            if (!success || tmp_scripts.Count == 0) {
                // If we got zero scripts something's wrong, or they didn't have a
                // schedule.  Either way just pause for a while so we don't spam a bunch
                // of messages.
                tmp_scripts.Clear();
                if (def != null) {
                    Logger.Warning("Failed to create any script for " + _entity.GetUniqueName() + " def " + def.name + " between " + lasthour + " to " + Game.ctx.clock.currentHourOfDayF);
                    // With a schedule, a short half-hour pause retries soon and keeps the warning
                    // from repeating every frame.
                    tmp_scripts.Add(
                        new GameScript(
                            new List<Action> {
                                new ActionPause {
                                    gamehours = 0.5f
                                }
                            }
                        )
                    );
                }
                else {
                    // Without a schedule, retrying cannot help, so the peep idles for a full game
                    // day before the next attempt.
                    tmp_scripts.Add(
                        new GameScript(
                            new List<Action> { 
                                new ActionPause {
                                    gamehours = 24f
                                }
                            }
                        )
                    );
                }
            }

            for (int i = 0, n = tmp_scripts.Count; i < n; i++) {
                _entity.components.script.AddScript(tmp_scripts[i]);
            }
            tmp_scripts.Clear();
        }

        private bool MakeLifetimeScript(ScheduleDefinition def, List<GameScript> scripts) {
            if (def.lifetime == null) {
                return false;
            }
            return FilterOneShots(def.lifetime, scripts, "LIFETIME");
        }

        private bool MakeOneshotDecision(ScheduleDefinition def, float lasthour, List<GameScript> scripts) {
            float hournow = Game.ctx.clock.currentHourOfDayF;
            // Two decisions in the same hour would otherwise roll the same oneshots again.
            if (hournow == lasthour) {
                return false; // Don't redo the same hour.
            }

            // tmp_oneshots is static and shared by every peep, so it is cleared before use and
            // again once it has been consumed.
            tmp_oneshots.Clear();
            bool found = def.FindAllOneshots(lasthour, hournow, tmp_oneshots);
            if (!found) {
                return false;
            }

            bool success = FilterOneShots(tmp_oneshots, scripts, "ONESHOT");
            tmp_oneshots.Clear();

            return success;
        }

        private bool FilterOneShots(List<ScheduleOneshot> sources, List<GameScript> destination, string debugname) {
            int num = 0;
            IRandom rand = _entity.data.ident.rng;
            foreach (ScheduleOneshot os in sources) {
                // Each oneshot is rolled on its own, so several can fire in one decision, or none;
                // a prob of 0 never fires and a prob of 1 always does.
                if (rand.GenerateFloat() < os.prob) {
                    Game.ctx.schedule.CreateScriptsInto(_entity, os.tasks, destination);
                    num++;
                }
            }
            // Reports false when no roll succeeded, which lets MakeDecision fall through to the
            // next source.
            return num > 0;
        }

        private bool MakeBlockDecision(ScheduleDefinition def, float lasthour, List<GameScript> scripts) {
            float hournow = Game.ctx.clock.currentHourOfDayF;
            var block = def.FindBlock(hournow);
            if (block == null) {
                Logger.Error("Can't find a default action block at time " + hournow + " for " + _entity.GetUniqueName());
                return false;
            }
            Game.ctx.schedule.CreateScriptsInto(_entity, block.Value.tasks, scripts);
            return true;
        }

        private void DoHourlyMemoryExpiration() {
            _entity.data.peep.memory.ExpireMemory(Game.ctx.clock.elapsedSimSeconds);
        }

        private void DebugPrintState() {
            if (!ShowDebug) {
                return;
            }
            if (entity.components.script.IsScriptRunning) {
                DebugCurrentScript = entity.components.script.queue.Head.Name;
            }
            else {
                DebugCurrentScript = "(none)";
            }
        }

        public static string FindAnimation(Gender gender, PeepAnim anim) {
            var fallback = "default-m";
            // Unspecified gender uses the male animations.
            var effectivegender = gender == Gender.U ? Gender.M : gender;
            // The Gender enum value is used directly as the list index.
            int genderIndex = (int)effectivegender;
            // Out-of-range values fall back to "default-m" with a warning instead of throwing.
            if (genderIndex >= PeepAnimMap.Count) {
                Logger.Warning("Missing animations for gender: " + effectivegender);
                return fallback;
            }
            var map = PeepAnimMap[genderIndex];
            int j = (int)anim;
            if (j >= map.Count) {
                Logger.Warning("Invalid animation name: " + anim);
                return fallback;
            }
            return map[j];
        }

        public bool PlayAnimation(PeepAnim anim, bool forcerestart = false, bool randomizeFrameOnRestart = false) {
            string animname = FindAnimation(data.gender, anim);
            bool changed = _entity.components.sprite.SetAnimation(animname, forcerestart);
            // Randomising the start frame when an animation changes keeps walking peeps from
            // moving in step.
            if (changed && randomizeFrameOnRestart) {
                _entity.components.sprite.RandomizeFrame(_entity.data.ident.rng);
            }
            if (changed) {
                UpdateCartAnimation();
            }
            return changed;
        }

        internal void UpdateWalkingPosition(WorldPos pos, PeepAnim anim) {
            _entity.components.placement.MoveWorld(pos);
            UpdateCartPosition();
            PlayAnimation(anim, false, true);
        }

        public Entity FindWorkplace() {
            return !data.HasWorkHere ? null : Game.ctx.entityman.Find(data.workid);
        }

        // Returns whether proper machinery is in place to deliver.
        public bool CanPerformDeliveries() {
            var pEntity = FindWorkplace();
            if (pEntity == null || pEntity.components.unit == null) {
                // Peeps without a unit workplace are never blocked from delivering.
                return true; // Doesn't check.
            }
            return pEntity.enabled && pEntity.components.unit.AreAllUtilityNeedsSatisfied();
        }

        public Entity FindApartment() {
            return !data.HasHomeHere ? null : Game.ctx.entityman.Find(data.homeid);
        }

        /** returns the current workid's workstation in their current layout, if any. */
        public AnchorWorkstationDef? FindWorkstation() {
            Entity workplace = FindWorkplace();
            if (workplace == null || workplace.config.workplace == null) {
                return null;
            }
            int index = data.workstation;
            // Indices outside the workers list yield null rather than an exception.
            if (index >= workplace.data.workplace.workers.Count || index < 0) {
                return null;
            }
            LayoutDefinition def = LayoutUtils.FindUnitActiveLayout(workplace);
            if (def == null || def.workstations == null) {
                return null;
            }
            if (index >= def.workstations.Count) {
                return null;
            }
            return def.workstations[index];
        }

        public Entity FindSpawner() {
            return Game.ctx.entityman.Find(data.spawnerid);
        }

        public GridPosF? FindSpawnerPos() {
            var spawner = FindSpawner();
            if (spawner == null) {
                return null;
            }
            return spawner.components.spawner.GetSpawnPoint();
        }

        public void ForceHomeForHotelGuest(int newhomeid) {
            data.homeid = newhomeid;
        }

        public int TryPayForHotelRoom(Entity room) {
            int rate = data.hotelguestrate;
            // A rate of 0 or less charges nothing and leaves the paid date unchanged; the rate is
            // returned either way.
            if (rate > 0) {
                Game.ctx.sim.player.DoAdd((Money)rate, Reason.HotelRevenues, room);
                // The day number of the payment is recorded for later checks.
                data.hotellastpaiddate = Game.ctx.clock.currentDayNumber;
            }
            return rate;
        }

        private WorldPos? FindServiceAnchor(Entity target, List<SupportTaskType> tasktypes) {
            if (tasktypes == null) {
                return null;
            }
            var def = LayoutUtils.FindUnitActiveLayout(target);
            if (def == null || def.serviceanchors == null || def.serviceanchors.Count == 0) {
                return null; // no anchors
            }
            // Task types are tried in list order, so the first type with a matching anchor wins
            // over anchor order.
            for (int i = 0, n = tasktypes.Count; i < n; i++) {
                var type = tasktypes[i];
                for (int j = 0, m = def.serviceanchors.Count; j < m; j++) {
                    var anchor = def.serviceanchors[j];
                    if (anchor.tasktype == type) {
                        return anchor.GetPos(_entity.data.ident.rng);
                    }
                }
            }
            return null;
        }

        public WorldPos? FindServiceAnchor(Entity unit) {
            WorldPos? result = FindServiceAnchor(unit, _entity.config.peep.tasktypes);
            if (result == null) {
                // Falls back to the anchors for SupportTaskType.None when no task-specific anchor
                // exists.
                result = FindServiceAnchor(unit, _notask);
            }
            return result;
        }

        private static readonly List<SupportTaskType> _notask = new List<SupportTaskType> { SupportTaskType.None };

        public WorldPos? FindVisitorAnchor(Entity unit, IRandom rng) {
            var def = LayoutUtils.FindUnitActiveLayout(unit);
            if (def == null || def.visitoranchors == null || def.visitoranchors.Count == 0) {
                return null; // no anchors
            }
            return rng.PickElement(def.visitoranchors).GetPos(rng);
        }

        public WorldPos? FindReservedAnchor(Entity unit, bool sleep) {
            if (unit.components.reservations == null) {
                return null;
            }
            AnchorReservedDef? anchor = unit.components.reservations.FindClaimedAnchorOrNull(_entity);
            if (anchor != null) {
                var def = (AnchorReservedDef)anchor;
                return def.GetPos();
            }
            return null;
        }

        // Must match the check in EntityManager.IsUnclaimedTaskAvailable
        public bool IsUnclaimedTaskAvailable() {
            var tasktypes = config.tasktypes;
            return tasktypes != null && Game.ctx.sim.support.IsAnyTaskWaiting(tasktypes);
        }

        public bool HasTask() {
            var tasktypes = config.tasktypes;
            return tasktypes != null && Game.ctx.sim.support.HasAssignedTask(entity.id);
        }

        public SupportTask GetTaskUnsafe() {
            return Game.ctx.sim.support.GetAssignedTaskUnsafe(entity.id);
        }

        public bool DoesIgnoreBreakage() {
            var type = FindPeepType();
            return type == PeepType.Builder || type == PeepType.Repair;
        }

        public PeepType FindPeepType() {
            // The type is cached after the first successful computation. An unknown result stays
            // NotYetComputed, so it is computed again on every call.
            if (_type == PeepType.NotYetComputed) {
                _type = DetermineType();
            }
            return _type;
        }

        private PeepType DetermineType() {
            if (data.visitid == 0 && data.homeid == 0 && data.workid == 0) {
                Logger.Error("Unknown type for npc " + _entity.GetUniqueName());
                return PeepType.NotYetComputed;
            }
            // The hotel guest setting from config takes precedence over the visit, home and work
            // ids.
            if (config.hotelguest == PeepConfig.HotelGuestType.Business) {
                return PeepType.HotelGuestBusiness;
            }
            else if (config.hotelguest == PeepConfig.HotelGuestType.Tourist) {
                return PeepType.HotelGuestTourist;
            }
            // Checked in order visit, home, then work; a peep with several ids gets the first that
            // applies.
            if (data.visitid != 0) {
                return PeepType.Visitor;
            }
            else if (data.homeid != 0) {
                return PeepType.Resident;
            }
            Entity workplace = Game.ctx.entityman.Find(data.workid);
            if (workplace == null) {
                Logger.Warning("Unexpected missing workplace workid " + data.workid + " for npc " + _entity.GetUniqueName());
                return PeepType.OtherWorker;
            }
            var template = workplace.config.template;
            // Builders and repair crews are recognised by the workplace template name, so renaming
            // those templates changes the type.
            if (template == "support-construction" || template == "support-construction-expanded") {
                return PeepType.Builder;
            }
            if (template == "support-maintenance" || template == "support-maintenance-expanded") {
                return PeepType.Repair;
            }
            if (workplace.config.office != null) {
                return PeepType.OfficeWorker;
            }
            if (workplace.config.service != null && workplace.config.service.servicetype == ScoringType.Service) {
                return PeepType.ServiceWorker;
            }
            return PeepType.OtherWorker;
        }

    }
}
