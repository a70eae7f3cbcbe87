using System;
using System.Linq;
using UnityEngine;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.UI.Session.HUD;
using Game.Util;
using MideTra.Util;

namespace Game.AI.Actions.Tutorial
{
    // // TUTORIAL

    //
    // Camera control
    //

    /// <summary>
    /// Wait for the player to pan or move the camera.
    /// </summary>
    public class TutWaitForCamera : GameAction
    {
        /// <summary>
        /// Minimum absolute zoom change that ends the wait; zero disables the zoom check.
        /// </summary>
        public float zoomdelta;
        /// <summary>
        /// Minimum camera travel distance that ends the wait; zero disables the position check.
        /// Either check alone can stop the action.
        /// </summary>
        public float posdelta;

        float _startZoom;
        Vector2 _startPos;

        public TutWaitForCamera() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForCamera();
            action.zoomdelta = zoomdelta;
            action.posdelta = posdelta;
            return action;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // Baselines are taken when the step starts, so camera movement made before the step
            // began does not count.
            _startZoom = Game.serv.camera.GetZoom();
            _startPos = Game.serv.camera.GetPosition();
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            if (zoomdelta != 0.0f) {
                // Absolute value, so zooming in or out by the same amount both count, e.g. 5 to 3
                // or 5 to 7 with zoomdelta 2.
                var dzoom = Math.Abs(_startZoom - Game.serv.camera.GetZoom());
                if (dzoom >= zoomdelta) {
                    Stop();
                }
            }

            if (posdelta != 0.0f) {
                var dpos = Vector2.Distance(_startPos, Game.serv.camera.GetPosition());
                // Strictly greater, unlike the zoom check, so moving exactly posdelta does not
                // finish the step.
                if (dpos > posdelta) {
                    Stop();
                }
            }
        }
    }

    //
    // HUD UI control
    //

    public class TutWaitForBuildRibbon : GameAction
    {
        /// <summary>
        /// Compared with plain equality, so a null ribbonid waits for no category to be selected.
        /// </summary>
        public string ribbonid;
        public string tabid;

        public TutWaitForBuildRibbon() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForBuildRibbon();
            action.ribbonid = ribbonid;
            action.tabid = tabid;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            var ctrl = Game.ctx.hud.newbuild.ctrl;
            // Null category or tab maps to a null id, so a closed ribbon can match a null target.
            var curribbonid = ctrl.category == null ? null : ctrl.category.id;
            var curtabid = ctrl.tab == null ? null : ctrl.tab.id;

            if (ribbonid != curribbonid) return;
            // A null tabid accepts any tab once the ribbon matches.
            if (tabid != null && tabid != curtabid) return;

            Stop();
        }
    }

    //
    // Game simulation
    //

    // count of all entities of the template or with the specified tag
    public class TutWaitForEntityCount : GameAction
    {
        /// <summary>
        /// Template takes precedence; tag is only consulted when template is null.
        /// </summary>
        public string template;
        public string tag;
        public int count;
        public Test test;

        public enum Test { AtLeast, Exactly }

        public TutWaitForEntityCount() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForEntityCount();
            action.template = template;
            action.tag = tag;
            action.count = count;
            action.test = test;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            // With neither template nor tag set the count is zero, so AtLeast with count 0 or
            // Exactly 0 finishes at once.
            var except = template == null ?
                (tag == null ? null : Game.ctx.entityman.GetCachedUnitsByTagUnsafe(tag)) :
                Game.ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template);
            // Disabled entities are excluded from the count.
            var numcount = (except == null) ? 0 : except.Count(e => e.enabled);
            switch(test) {
                case Test.AtLeast:
                    if (numcount >= count) {
                        Stop();
                    }
                    break;
                case Test.Exactly:
                    // Exactly only stops while the count is equal on an update; passing over the
                    // value between updates keeps waiting.
                    if (numcount == count) {
                        Stop();
                    }
                    break;
            }
        }
    }

    // counts people not visitors
    public class TutWaitForPopulation : GameAction
    {
        public int count;
        public Test test;
        public enum Test { AtLeast, Exactly }

        public TutWaitForPopulation() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForPopulation();
            action.count = count;
            action.test = test;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            // Only locals are counted, so visitors never advance this step.
            var numcount = Game.ctx.board.peeppos.GetCountLocals();
            switch(test) {
                case Test.AtLeast:
                    if (numcount >= count) {
                        Stop();
                    }
                    break;
                case Test.Exactly:
                    if (numcount == count) {
                        Stop();
                    }
                    break;
            }
        }
    }

    public class TutWaitForPrestige : GameAction
    {
        public float amount;
        public Test test;
        public enum Test { AtLeast, Exactly }

        public TutWaitForPrestige() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForPrestige();
            action.amount = amount;
            action.test = test;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            var num = Game.ctx.sim.prestige.GetPrestigeCurrent();
            switch(test) {
                case Test.AtLeast:
                    if (num >= amount) {
                        Stop();
                    }
                    break;
                case Test.Exactly:
                    // Float equality; this only stops if prestige lands on exactly this value.
                    if (num == amount) {
                        Stop();
                    }
                    break;
            }
        }
    }

    public class TutWaitForAllUnitConstructionDone : GameAction
    {
        public TutWaitForAllUnitConstructionDone() {}

        public override GameAction Clone()
        {
            return new TutWaitForAllUnitConstructionDone();
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            var dics = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe();
            var units = dics.Values;
            // Stops only when no enabled unit still needs building, so it also finishes at once on
            // an empty board.
            var unitstobuild = units.Where(e => e.enabled && e.components.placement.NeedsToBeBuilt());
            if (!unitstobuild.Any()) Stop();
        }
    }

    //
    // UI popups
    //

    public class TutWaitForDialog : GameAction
    {
        public Type type;
        /// <summary>
        /// The state to wait for: true waits for the dialog to open, false waits for it to close.
        /// </summary>
        public bool showing;
        /// <summary>
        /// Only used for UnitInfo; 0 matches any unit, otherwise the panel must show that entity
        /// id.
        /// </summary>
        public int eid;

        public enum Type {
            MoveInAds, MoveInTenants, MoveInServices,
            OverlaysRibbon,
            UnitInfo,
            Budget, Consultants, Loans, Contracts,
            Ada,
            HotelRooms, HotelRatings, Performers,
        }

        public TutWaitForDialog() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForDialog();
            action.type = type;
            action.showing = showing;
            action.eid = eid;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            // Rechecked every update, so with showing false a dialog already closed finishes the
            // step immediately.
            var curshowing = IsShowing(type, eid);
            if (curshowing == showing) {
                Stop();
            }
        }

        private static bool IsShowing(Type type, int eid) {
            var serv = Game.ctx.hud;
            switch(type) {
                case Type.MoveInAds: return serv.addialog.showing;
                case Type.MoveInTenants: return serv.tenantsdialog.showing;
                case Type.MoveInServices: return serv.servicesdialog.showing;

                case Type.OverlaysRibbon: return serv.hudmap.IsMapSubpanelShowing();

                case Type.UnitInfo: return serv.unitinfo.showing && (eid == 0 || eid == serv.unitinfo.GetEid());

                // Only the topmost popup is checked, so a popup hidden under another one reads as
                // not showing.
                case Type.Budget: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Session.Economy.CashflowPopup;
                case Type.Consultants: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Popups.ConsultantPopup;
                case Type.Loans: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Session.Economy.LoansPopup;
                case Type.Contracts: return serv.quests.showing;

                case Type.Ada: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Session.Ada.AdaReport;

                case Type.HotelRooms: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Session.Hotels.HotelRoomsPopup;
                case Type.HotelRatings: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Session.Hotels.HotelRatingsPopup;
                case Type.Performers: return Game.serv.dialogs.TopPopupUnsafe is global::Game.UI.Session.Hotels.PerformerListPopup;
            }

            // Reached only for enum values with no case above; the step then waits as if the
            // dialog were closed.
            Logger.Warning("Unknown dialog type when waiting: " + type);
            return false;
        }
    }

    //
    // Overlays
    //

    public class TutWaitForHeatmap : GameAction
    {
        public HeatmapType type;

        public TutWaitForHeatmap() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForHeatmap();
            action.type = type;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (Game.ctx.board.debug.heatmaps.currentHeatmap == type) Stop();
        }
    }

    //
    // Game simulation state
    //

    public class TutWaitForGameSpeed : GameAction
    {
        public Type type;

        public enum Type { Paused, Normal, High }

        public TutWaitForGameSpeed() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForGameSpeed();
            action.type = type;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            var clock = Game.ctx.clock;
            bool done = false;
            switch(type) {
                case Type.Paused: done = clock.paused; break;
                // Normal includes any multiplier of 1 or lower and does not look at the paused
                // flag.
                case Type.Normal: done = clock.speedMultiplier <= 1.0f; break;
                case Type.High: done = clock.speedMultiplier > 1.0f; break;
                default:
                    Logger.Warning("Unknown type: " + type);
                    break;
            }
            if (done) Stop();
        }
    }

    //
    // Input modes
    //

    public class TutWaitRealTime : GameAction
    {
        public float realseconds;

        /// <summary>
        /// Stored only at start; the wait is not restarted if realseconds changes afterwards.
        /// </summary>
        float _startTime;
        float _endTime;

        public TutWaitRealTime() {}

        public override GameAction Clone()
        {
            var action = new TutWaitRealTime();
            action.realseconds = realseconds;
            return action;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // Real time is used so the wait runs out even while the game is paused or sped up.
            _startTime = Time.realtimeSinceStartup;
            _endTime = _startTime + realseconds;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            if (Time.realtimeSinceStartup >= _endTime) {
                Stop();
            }
        }
   }

    /// <summary>
    /// Wait until the player has selected a specific template for a buy action
    /// </summary>
    public class TutWaitForBuyEntityInputMode : GameAction
    {
        public string template;

        public TutWaitForBuyEntityInputMode() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForBuyEntityInputMode();
            action.template = template;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            // Only the top input mode is inspected, so a matching mode under another one does not
            // count.
            if (!(Game.serv.input.Peek() is global::Game.Session.Input.BuyEntityInputMode mode)) {
                return;
            }
            // A null template matches only a buy mode whose cursor template is also null.
            if (mode.cursorTemplateName != template) {
                return;
            }
            Stop();
        }
    }

    /// <summary>
    /// Wait until the player is in default input mode.
    /// </summary>
    public class TutWaitForDefaultInputMode : GameAction
    {
        public TutWaitForDefaultInputMode() {}

        public override GameAction Clone()
        {
            return new TutWaitForDefaultInputMode();
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (!(Game.serv.input.Peek() is global::Game.Session.Input.DefaultInputMode)) {
                return;
            }
            Stop();
        }
    }

    /// <summary>
    /// Wait until the player is in add floor input mode.
    /// </summary>
    public class TutWaitForAddFloorInputMode : GameAction
    {
        public TutWaitForAddFloorInputMode() {}

        public override GameAction Clone()
        {
            return new TutWaitForAddFloorInputMode();
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (!(Game.serv.input.Peek() is global::Game.Session.Input.AddFloorInputMode)) {
                return;
            }
            Stop();
        }
    }

    /// <summary>
    /// Wait until the player is in add utility input mode.
    /// </summary>
    public class TutWaitForAddUtilityInputMode : GameAction
    {
        public RangeType type;

        public TutWaitForAddUtilityInputMode() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForAddUtilityInputMode();
            action.type = type;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (!(Game.serv.input.Peek() is global::Game.Session.Input.AddPipeInputMode mode)) {
                return;
            }
            // Stops only for the pipe mode of the requested utility type.
            if (mode.type != type) {
                return;
            }
            Stop();
        }
    }

        //
        // Board states
        //

    /// <summary>
    /// Wait until there is floor in the specified region.
    /// </summary>
    public class TutWaitForFloor : GameAction
    {
        public GridPos pos;
        public GridPos size;
        public bool finishedonly;

        public TutWaitForFloor() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForFloor();
            action.pos = pos;
            action.size = size;
            action.finishedonly = finishedonly;
            return action;
        }

        // wait until there's floor in the tiles, no wall requirement
        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (AllTilesHaveFloor()) {
                Stop();
            }
        }

        private bool AllTilesHaveFloor() {
            var grid = Game.ctx.board.grid;
            // The region runs from pos up to but excluding pos + size; a zero or negative size
            // gives an empty region that finishes at once.
            for (var y = pos.y; y < pos.y + size.y; ++y) {
                for (var x = pos.x; x < pos.x + size.x; ++x) {
                    var cell = grid.FindGridCellOrNull(new GridPos(x, y));
                    // Cells outside the grid are skipped, so they never hold the step back.
                    if (cell == null) continue;
                    // either there's no floor here or
                    // floor is present, but wall is still being built
                    if (!cell.hasFloor) {
                        return false;
                    }
                    // With finishedonly, a floor under a wall that is missing or still under
                    // construction does not count.
                    if (finishedonly) {
                        var wall = Game.ctx.entityman.Find(cell.wallId);
                        if (wall == null || wall.components.placement.NeedsToBeBuilt()) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }

    /// Wait until the utilities in the area are connected
    public class TutWaitForUtilities : GameAction
    {
        public GridPos pos;
        public GridPos size;
        public RangeType type;

        public TutWaitForUtilities() { }

        public override GameAction Clone()
        {
            var action = new TutWaitForUtilities();
            action.pos = pos;
            action.size = size;
            action.type = type;
            return action;
        }

        // wait until utils are in tiles
        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (AllTilesHaveFloor()) {
                Stop();
            }
        }

        /// <summary>
        /// Despite its name this checks for pipes of the given type; every tile in the region must
        /// have one.
        /// </summary>
        private bool AllTilesHaveFloor() {
            var infra = Game.ctx.sim.infra;
            for (var y = pos.y; y < pos.y + size.y; ++y) {
                for (var x = pos.x; x < pos.x + size.x; ++x) {
                    if (!infra.DoesHavePipe(type, new GridPos(x, y))) {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    //
    // Consultant
    //

    public class TutWaitForUpgradeActive : GameAction
    {
        public string id;

        public TutWaitForUpgradeActive() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForUpgradeActive();
            action.id = id;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            // Checked every update with no baseline, so an upgrade already active when the step
            // starts finishes it at once.
            if (Game.ctx.sim.consultants.IsUpgradeActive(id)) {
                Stop();
            }
        }
    }

    //
    // Services
    //

    public class TutWaitForServicePending : GameAction
    {
        public int eid;
        public SupportTaskType task;
        public bool expected;

        public TutWaitForServicePending() {}

        public override GameAction Clone()
        {
            var action = new TutWaitForServicePending();
            action.eid = eid;
            action.task = task;
            action.expected = expected;
            return action;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            // A task counts as pending whether it is still waiting or already assigned to someone.
            var current = Game.ctx.sim.support.IsTargetTaskWaiting(task, eid) ||
                          Game.ctx.sim.support.IsTargetTaskAssigned(task, eid);
            // With expected false the step waits until the task is neither waiting nor assigned.
            if (current == expected) {
                Stop();
            }
        }
    }

}
