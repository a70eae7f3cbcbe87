using Game.Session.Board;
using Range = Game.Session.Board.Range;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Components;
using Game.Systems.Events;
using Game.Util;
using System;
using System.Collections.Generic;
using MideTra.Util;
using Music = Assets.Code.Music;
using UnityEngine;

namespace Game.Session.Sim
{
    /// <summary>
    /// Subsystem for managing all things infrastructure - utilities, pipes, meters, closets, etc. It wraps
    /// a Ranges instance, detecting changes to the closet/pipe state of the environment and adjusting
    /// the Ranges instance as necessary. It also detects utility supply and demand changes and fires 
    /// events to keep the main GameState instance in sync.
    /// </summary>
    public class InfrastructureManager : SubManager<SimManager>
    {
        internal static readonly int PIPE_FLOOR = -1;

        public static readonly RangeType[] ALL_PIPE_TYPES = new RangeType[]
        {
            RangeType.UtilWater,
            RangeType.UtilGas,
            RangeType.UtilPower,
            RangeType.UtilPhone,
            RangeType.UtilCable,
            RangeType.UtilHVAC,
        };

        public static readonly RangeType[] NEW_GAME_PIPE_TYPES = new RangeType[]
        {
            RangeType.UtilWater,
            RangeType.UtilGas,
            RangeType.UtilPower,
            RangeType.UtilPhone,
            RangeType.UtilCable,
        };

        public static readonly Dictionary<RangeType, Color> UTIL_COLORS = new Dictionary<RangeType, Color>(new RangeTypeComparer())
        {
            { RangeType.UtilCable, HexToColor("#EA703BFF") },
            { RangeType.UtilGas, HexToColor("#4CB9D3FF") },
            { RangeType.UtilPhone, HexToColor("#F4A04DFF") },
            { RangeType.UtilPower, HexToColor("#FFE566FF") },
            { RangeType.UtilWater, HexToColor("#4A8DD8FF") },
            { RangeType.UtilHVAC, HexToColor("#4A8DD8FF") }, 
        };

        public static readonly Dictionary<RangeType, string> UTIL_LOC_STRINGS_PIPES = new Dictionary<RangeType, string>(new RangeTypeComparer())
        {
            { RangeType.UtilCable, "ui.utilcable.pipes" },
            { RangeType.UtilGas, "ui.utilgas.pipes" },
            { RangeType.UtilPhone, "ui.utilphone.pipes" },
            { RangeType.UtilPower, "ui.utilpower.pipes" },
            { RangeType.UtilWater, "ui.utilwater.pipes" },
            { RangeType.UtilHVAC, "ui.utilhvac.pipes" },
        };

        public static readonly Dictionary<RangeType, NotifType> UTIL_MISSING_NOTIFS = new Dictionary<RangeType, NotifType>(new RangeTypeComparer())
        {
            { RangeType.UtilCable, NotifType.NotEnoughCable },
            { RangeType.UtilGas, NotifType.NotEnoughGas },
            { RangeType.UtilPhone, NotifType.NotEnoughPhone },
            { RangeType.UtilPower, NotifType.NotEnoughPower },
            { RangeType.UtilWater, NotifType.NotEnoughWater },
            { RangeType.UtilHVAC, NotifType.NotEnoughHVAC },
        };

        public static readonly Dictionary<RangeType, NotifType> CONN_MISSING_NOTIFS = new Dictionary<RangeType, NotifType>(new RangeTypeComparer())
        {
            { RangeType.UtilCable, NotifType.NeedConnCable },
            { RangeType.UtilGas, NotifType.NeedConnGas },
            { RangeType.UtilPhone, NotifType.NeedConnPhone },
            { RangeType.UtilPower, NotifType.NeedConnPower },
            { RangeType.UtilWater, NotifType.NeedConnWater },
            { RangeType.UtilHVAC, NotifType.NeedConnHVAC },
        };

        private RangeTracker _ranges;
        public InfraDisplay display;
        public InfraStats stats;

        public MideTra.Util.Listeners onInfrastructureInitialized;

        private bool _needToRecomputeUtilityClaims;

        public static bool DebugIsPipeType(RangeType type) {
            return
              type == RangeType.UtilWater ||
              type == RangeType.UtilGas ||
              type == RangeType.UtilPower ||
              type == RangeType.UtilPhone ||
              type == RangeType.UtilCable ||
              type == RangeType.UtilHVAC;
        }

        private static Color HexToColor(String hex)
        {
            if (ColorUtility.TryParseHtmlString(hex, out Color color))
                return color;
            return color;
        }

        public bool IsInfrastructureInitialized { get; private set; }


        public void Initialize(SimManager manager)
        {
            _ranges = Game.ctx.board.ranges;

            onInfrastructureInitialized = new MideTra.Util.Listeners();

            display = new InfraDisplay();
            display.Initialize();

            stats = new InfraStats();
            stats.Initialize();

            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnNewGameStarted);
            Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnLoadedGameStarted);
            Game.ctx.events.AddListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
            Game.ctx.events.AddListener(GameEventType.EntityConstructionFinish, OnAfterConstructionFinished);
            Game.ctx.events.AddListener(GameEventType.EntityBroken, OnEntityBrokenUnbroken);
            Game.ctx.events.AddListener(GameEventType.EntityUnbroken, OnEntityBrokenUnbroken);
            Game.ctx.events.AddListener(GameEventType.RandomEventChanged, OnRandomEvent);
        }

        public void Release()
        {
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnNewGameStarted);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnLoadedGameStarted);
            Game.ctx.events.RemoveListener(GameEventType.EntityBeforeDestroyedByPlayer, OnBeforeEntityDestroyed);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnAfterEntityDestroyed);
            Game.ctx.events.RemoveListener(GameEventType.EntityConstructionFinish, OnAfterConstructionFinished);
            Game.ctx.events.RemoveListener(GameEventType.EntityBroken, OnEntityBrokenUnbroken);
            Game.ctx.events.RemoveListener(GameEventType.EntityUnbroken, OnEntityBrokenUnbroken);
            Game.ctx.events.RemoveListener(GameEventType.RandomEventChanged, OnRandomEvent);

            onInfrastructureInitialized.Clear();
            onInfrastructureInitialized = null;

            stats.Release();
            stats = null;

            display.Release();
            display = null;

            _ranges = null;
        }

        /// <summary>
        /// When we're starting a new game we don't run any hookup methods - no utilities need
        /// to be activated or deactivated, since all are active and no closets are placed. All we
        /// need to do is set up a pipe floor and activate pipes for step 1 and then fire our initialization event.
        /// </summary>
        /// <param name="gev"></param>
        private void OnNewGameStarted(GameEvent gev) {
            var grid = Game.ctx.board.grid;

            // We use a single floor _PIPE_FLOOR to hold all pipes
            foreach (var type in NEW_GAME_PIPE_TYPES) {
                // Every pipe type gets one range on the pipe floor spanning one cell past each map
                // edge, so any column can connect down or up to it. HVAC is not in this list, so a
                // new game starts with no HVAC pipes at all.
                _ranges.GetFloor(PIPE_FLOOR).AddRange(type, PIPE_FLOOR, grid.mapleft - 1, grid.mapright + 1);
                // Activation must be recomputed after the range is added, because
                // RecomputeActivation marks every pipe-floor range active and derives the other
                // floors from it.
                UpdateActivation(type);
            }

            // Set before invoking listeners so a handler that checks IsInfrastructureInitialized
            // sees true.
            IsInfrastructureInitialized = true;
            onInfrastructureInitialized.Invoke();
        }

        private void OnLoadedGameStarted(GameEvent gev) {
            // A loaded game already has its ranges and connectors, so only activation, supply and
            // display are rebuilt, and this covers all six types including HVAC.
            foreach (var type in ALL_PIPE_TYPES) {
                UpdateActivation(type);
            }

            stats.RecomputeAvailable();
            display.RegenerateAllPipes();

            IsInfrastructureInitialized = true;
            onInfrastructureInitialized.Invoke();
        }

        private void UpdateActivation(RangeType type)
        {
            RecomputeActivation(type);
            display.RegeneratePipes(type);
        }

        public void DoMinuteUpdate()
        {
            // The flag is cleared before recomputing, so a pipe change made during the recompute
            // is picked up on the next minute rather than lost.
            if (_needToRecomputeUtilityClaims)
            {
                _needToRecomputeUtilityClaims = false;
                stats.RecomputeNeededAndClaimed();
            }
        }

        /// <summary>
        /// Any time an entity is broken or unbroken we need to recompute utility state since the broken/unbroken
        /// state of closets counts
        /// </summary>
        /// <param name="gev"></param>
        public void OnEntityBrokenUnbroken(GameEvent gev)
        {
            Entity entity = Game.ctx.entityman.Find(gev.eid);
            // Only closets change supply; Find is assumed to return an entity here, since a null
            // result would throw.
            if (entity.components.closet != null)
            {
                stats.RecomputeAvailable();
                display.RegenerateAllPipes();
            }
        }

        public void OnRandomEvent(GameEvent gev) {
            stats.RecomputeAvailable();
        }

        /// <summary>
        /// Show when a closet is hovered. 
        /// </summary>
        public void ShowClosetDialog(Entity e)
        {
            Game.ctx.hud.unitinfo.Show(e);

            // For sound effect:
            ClosetConfig closetconfig = e.config.closet;
            if (closetconfig == null) {
                Logger.Warning("Expected infra entity, got: " + e.GetUniqueName());
                return;
            }

            ClosetComponent c = e.components.closet;
            if (!closetconfig.IsMeter()) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetGeneric);
            } else if (c.ProvidesUtilityOfType(RangeType.UtilPower)) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetPower);
            } else if (c.ProvidesUtilityOfType(RangeType.UtilPhone)) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetPhone);
            } else if (c.ProvidesUtilityOfType(RangeType.UtilCable)) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetCable);
            } else if (c.ProvidesUtilityOfType(RangeType.UtilWater)) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetWater);
            } else if (c.ProvidesUtilityOfType(RangeType.UtilGas)) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetGas);
            } else if (c.ProvidesUtilityOfType(RangeType.UtilHVAC)) {
                Game.serv.audio.PlayUISFX(Music.UIEffectType.UnitClickClosetGas);
            }
        }

        /// <summary>
        /// Hide the closet dialog
        /// </summary>
        public void HideClosetDialog(Entity e)
        {
            Game.ctx.hud.unitinfo.Hide();
        }

        /// <summary>
        /// Check if we can put a pipe in this spot by checking if we can pipe from either direction. If we can from both,
        /// the closer connector wins, and on a tie the connector on the right is used.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pos"></param>
        /// <param name="connector">The position of the connected pipe this one attaches to</param>
        /// <returns></returns>
        public bool CanPlacePipe(RangeType type, GridPos pos, out GridPos connector)
        {
            if (!IsPosValidGridCell(pos) || _ranges.FindRangeThatContains(type, pos) != null)
            {
                connector = new GridPos();
                return false;
            }

            // The search looks at most two cells in each direction, so a connector up to two cells
            // away can be found and at most one gap cell is bridged.
            int dxleft = 2;

            bool canleft = CanPlacePipeHelper(type, pos, -1, dxleft, out GridPos leftconnector);
            bool canright = CanPlacePipeHelper(type, pos, 1, dxleft, out GridPos rightconnector);

            if (canleft)
            {
                if (canright)
                {
                    int dxright = rightconnector.x - pos.x;
                    int dxfleft = pos.x - leftconnector.x;
                    // On equal distance the right connector wins, since the comparison is <=.
                    // Example: with pos.x 5, left at 3 and right at 7, both distances are 2 and
                    // the right one is used.
                    if (dxright <= dxfleft)
                        connector = rightconnector;
                    else
                        connector = leftconnector;
                    return true;
                }
            }

            if (canleft)
            {
                connector = leftconnector;
                return true;
            }

            if (canright)
            {
                connector = rightconnector;
                return true;
            }

            // Prefer the left
            connector = leftconnector;
            return false;
        }

        private bool CanPlacePipeHelper(RangeType type, GridPos thispos, int dir, int dxleft, out GridPos connector)
        {
            // Each step uses up one unit of dxleft, so the recursion depth is bounded by the
            // starting value.
            if (dxleft <= 0)
            {
                connector = new GridPos();
                return false;
            }

            GridPos nextpos = thispos.Add(dir, 0);
            // Only a connected range counts, so an unconnected painted pipe can't anchor a new
            // pipe.
            if (_ranges.FindConnectedRangeThatContains(type, nextpos) != null)
            {
                connector = nextpos;
                return true;
            }
            
            return CanPlacePipeHelper(type, nextpos, dir, dxleft - 1, out connector);
        }


        private bool IsPosValidGridCell(GridPos pos) {
            var cell = Game.ctx.board.grid.FindGridCellOrNull(pos);
            return cell != null && cell.hasFloor;
        }

        public bool ShouldShowBuildPipeValidCursor(RangeType type, GridPos pos)
        {
            if (!IsPosValidGridCell(pos))
                return false;

            GridPos left = pos.Add(-1, 0);
            GridPos right = pos.Add(1, 0);

            Range range = _ranges.FindRangeThatContains(type, pos);
            if (range != null)
            {
                // An existing pipe cell is valid only if it is an active endpoint, so pipes can be
                // extended only from live runs.
                if (!range.infraactive || !range.IsEndpoint(pos))
                    return false;

                // If the endpoint is one that we could draw a pipe from, it's valid
                bool leftvalid = IsPosValidGridCell(left) && _ranges.FindConnectedRangeThatContains(type, left) == null;
                bool rightvalid = IsPosValidGridCell(right) && _ranges.FindConnectedRangeThatContains(type, right) == null;

                return leftvalid || rightvalid;
            }

            // Otherwise we check if we can build to either neighbor
            bool leftconnected = IsPosValidGridCell(left) && _ranges.FindConnectedRangeThatContains(type, left) != null;
            bool rightconnected = IsPosValidGridCell(right) && _ranges.FindConnectedRangeThatContains(type, right) != null;

            return leftconnected || rightconnected;
        }

        /// <summary>
        /// Show when trying to place a pipe where there isn't a pipe.
        /// </summary>
        public bool ShowBuildPipeWarning(RangeType type, GridPos pos) {
            GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(pos);
            if (cell == null || !cell.hasFloor)
                return false;

            Range range = _ranges.FindRangeThatContains(type, pos);
            if (range != null) {
                return false;
            }

            GridPos left = pos.Add(-1, 0);
            GridPos right = pos.Add(1, 0);

            Range leftrange = _ranges.FindRangeThatContains(type, left);
            Range rightrange = _ranges.FindRangeThatContains(type, right);

            // A warning is shown when the cell has no pipe and either no neighbour pipe or an
            // inactive neighbour, so the player is told the new pipe won't be live.
            return (leftrange == null && rightrange == null) || (leftrange != null && !leftrange.infraactive) || (rightrange != null && !rightrange.infraactive);
        }

        public void DoPlacePipe(RangeType type, GridPos pos)
        {
            // The cell must be in a range before the closet hookup runs, because EnsureHookup
            // looks up the range at the build position.
            _ranges.EnsureInARange(type, pos);
            UpdateClosetOnPipeChange(type, pos, true);
            UpdateActivation(type);

            // Utility grades regenerate every minute, so we don't need to do it everytime we place a pipe. Just mark that one
            // needs to be done 
            _needToRecomputeUtilityClaims = true;
        }

        public bool CanRemovePipe(RangeType type, GridPos pos)
        {
            // Don't allow removing utilities off the bottom pipe
            if (pos.y == PIPE_FLOOR)
                return false;

            // Check if there is a utility here
            Range range = _ranges.FindRangeThatContains(type, pos);
            if (range == null)
                return false;

            // Don't remove a pipe under a closet that provides this utility
            Entity e = Game.ctx.board.grid.FindEntityOrNull(pos);
            // This relies on the closet component converting to bool, with a missing component
            // counting as false.
            if (e != null && e.components.closet && e.components.closet.ProvidesUtilityOfType(type))
            {
                return false;
            }

            return true;
        }

        public void DoRemovePipe(RangeType type, GridPos pos)
        {
            // The hookup is removed while the pipe cell still exists, because RemoveHookup looks
            // up the range containing that position.
            UpdateClosetOnPipeChange(type, pos, false);
            _ranges.RemoveFromARange(type, pos);
            UpdateActivation(type);

            // Utility grades regenerate every minute, so we don't need to do it everytime we place a pipe. Just mark that one
            // needs to be done 
            _needToRecomputeUtilityClaims = true;
        }

        public bool DoesHaveActivePipe(RangeType type, GridPos pos) {
            var range = _ranges.FindRangeThatContains(type, pos);
            return range != null && range.infraactive;
        }

        public bool DoesHavePipe(RangeType type, GridPos pos) {
            Range range = _ranges.FindRangeThatContains(type, pos);
            return range != null;
        }

        public void DoRemoveAllPipesWeCan(GridPos pos)
        {
            foreach (var type in ALL_PIPE_TYPES)
            {
                if (CanRemovePipe(type, pos))
                    DoRemovePipe(type, pos);
            }
        }

        public void OnUtilitySupplyChange(RangeType utility)
        {
            display.RegeneratePipes(utility);
        }

        /// <summary>
        /// The build pos is where the pipe is placed or removed. We look for a closet directly below it (at or below
        /// the pipe floor) and directly above it (at or above the pipe floor) and update its hookup.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="buildpos"></param>
        private void UpdateClosetOnPipeChange(RangeType type, GridPos buildpos, bool added)
        {
            // At exactly PIPE_FLOOR both branches run, so closets both above and below the pipe
            // floor are rehooked.
            if (buildpos.y <= PIPE_FLOOR)
            {
                UpdateClosetOnPipeChange(type, buildpos, buildpos.Add(0, -1), added);
            }
            if (buildpos.y >= PIPE_FLOOR)
            {
                UpdateClosetOnPipeChange(type, buildpos, buildpos.Add(0, 1), added);
            }
        }

        private void UpdateClosetOnPipeChange(RangeType type, GridPos buildpos, GridPos connpos, bool added)
        {
            // The closet fn takes the closet pos (/other/ pos) first and the build pos second
            var e = Game.ctx.board.grid.FindEntityOrNull(connpos);
            // Closets that are still unbuilt or don't provide this type are skipped, so no
            // connector is made for them.
            if (!IsValidCloset(e, type))
                return;

            if (added) {
                // A width of 1 is used because only the single cell next to the pipe changed.
                EnsureHookup(type, e.id, connpos, buildpos, 1);
            } else {
                RemoveHookup(type, e.id, connpos, buildpos, 1);
            }
        }

        /// <summary>
        /// All closets need to have a build position above or below them, and by computing this we can ensure that utilities that
        /// extend up to the next floor or down to the previous one are forming the right connections and detecting when they need
        /// to be provided or unprovided
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private int FindHookupDirection(GridPos pos)
        {
            // Closets below row 0 hook upward and the rest downward. This tests against 0, not
            // PIPE_FLOOR, so a closet on row -1 hooks downward.
            return pos.y < 0 ? 1 : -1;
        }

        private bool IsValidCloset(Entity e, RangeType type)
        {
            return
              e != null &&
              e.components.closet != null &&
              e.components.closet.ProvidesUtilityOfType(type) &&
              !e.components.placement.NeedsToBeBuilt();
        }

        private delegate bool HookupFunction(RangeType type, int eid, GridPos pos, GridPos otherpos, int width);

        private void RunHookup(HookupFunction fn, Entity e) {
            if (e == null || e.config.closet == null || e.config.closet.provides == null) {
                return;
            }

            var closet = e.config.closet;
            GridPos closetpos = e.data.placement.gridpos;

            // Buildpos is where the user would have had to sit down to build a connection, so it is where we are
            // negotiating the bottom
            GridPos buildpos = closetpos.Add(0, FindHookupDirection(closetpos));

            foreach (var pair in closet.provides) {
                RangeType type = pair.type;
                // The closet's footprint width is passed so EnsureHookup paints pipe under every
                // cell the closet covers.
                bool changes = fn(type, e.id, closetpos, buildpos, e.components.placement.config.size.x);
                if (changes) {
                    UpdateActivation(type);
                }
            }
        }

        private void OnBeforeEntityDestroyed(GameEvent gev)
        {
            // Remove hookup on connector before saving any changes to ranges
            Entity e = Game.ctx.entityman.Find(gev.eid);
            // Connectors are torn down before the entity and its ranges change, while the closet
            // entity can still be found by id.
            RunHookup(RemoveHookup, e);

            if (e.components.closet != null && e.config.closet.IsMeter()) {
                foreach (var valuePair in e.components.closet.config.provides) {
                    // Regeneration is put off to the next frame so it sees the state after
                    // destruction finishes.
                    TimerUtil.RunNextFrame(() => {
                        display.RegeneratePipes(valuePair.type);
                    });
                }
            }
        }

        private void OnAfterEntityDestroyed(GameEvent gev)
        {
            // An eid of 0 or no template context means there is nothing to look up, so the event
            // is ignored.
            if (gev.eid == 0)
                return;
            if (gev.context == null)
                return;

            EntityTemplate et = Game.ctx.entityman.FindTemplate(gev.context);
            if (et == null)
                return;

            bool ownsCloset = et.closet != null;
            bool ownsUtilities = et.unit != null && et.unit.needutilities != null && et.unit.needutilities.Count > 0;

            // The room claiming and the summary details about utility use have to be recomputed now that
            // everything changed
            if (ownsCloset || ownsUtilities) {
                // A removed compressor no longer feeds the range it stood on
                if (ownsCloset) {
                    foreach (var pair in et.closet.provides) {
                        RecomputeActivation(pair.type);
                    }
                }
                stats.RecomputeAvailable();
                display.RegenerateAllPipes();
            }
        }

        /// <summary>
        /// Create a connection from a closet to a painted pipe
        /// </summary>
        private bool EnsureHookup(RangeType type, int eid, GridPos pos, GridPos otherpos, int width) {
            // We ensure before we can make a hookup that we have a pipe to hook it to. The reason for this
            // is that first we paint the pipe, and then we build the closet. If the build gets cancelled,
            // then the pipe can keep getting maintained for whenever the entity is finished building
            for (int i = 0; i < width; i++) {
                // Pipe is painted under each cell of the closet's width first, so the range
                // lookups below can't miss the closet's own cells.
                _ranges.EnsureInARange(type, pos.Add(i, 0));
            }

            // Already connected, nothing to do
            RangeConnector conn = _ranges.FindConnectorOrNull(type, pos, otherpos);
            // A connector already owned by this entity means nothing changed; false tells
            // RunHookup to skip reactivation.
            if (conn != null && conn.eid == eid) {
                return false;
            }

            Range fromrange = _ranges.FindRangeThatContains(type, pos);
            Range torange = _ranges.FindRangeThatContains(type, otherpos);

            if (fromrange == null || torange == null) {
                return false;
            }

            fromrange.MakeConnection(pos, torange, otherpos, eid);
            return true;
        }

        /// <summary>
        /// Tear down a connection from a closet to a painted pipe
        /// </summary>
        /// <returns></returns>
        private bool RemoveHookup(RangeType type, int eid, GridPos pos, GridPos otherpos, int width)
        {
            RangeConnector conn = _ranges.FindConnectorOrNull(type, pos, otherpos);
            // Only the closet's own connector is removed, never one made by another entity at the
            // same spot.
            if (conn == null || conn.eid != eid) {
                return false;
            }

            Range parent = _ranges.FindRangeThatContains(type, pos);
            // The connector was found at pos, so a range is assumed to contain pos here.
            parent.RemoveConnection(conn);

            return true;
        }

        /// <summary>
        /// Recomputes activation status for all ranges of a utility type
        /// </summary>
        private void RecomputeActivation(RangeType type)
        {
            // Pipes on the @PIPE_FLOOR are all active - it is the absolute highest or lowest
            // connection we have. For all other pipes however, we recompute activation
            // by going to the 'floor' each range lies on
            List<Range> pipefloorRanges = _ranges.GetFloor(PIPE_FLOOR).GetRangesUnsafe(type);
            for (int i = 0, len = pipefloorRanges.Count; i < len; i++)
            {
                pipefloorRanges[i].infraactive = true;
            }

            // First we compute activation for anything above the pipe floor: starting one past it (it only connects down)
            // and then up to and including the floor just below the top floor
            for (int ytop = Game.ctx.board.grid.maptop, y = PIPE_FLOOR + 1; y < ytop; y++) {
                RecomputeActivation(type, y);
            }
            // Next we compute activation for anything below the pipe floor
            for (int ybottom = Game.ctx.board.grid.mapbottom, y = PIPE_FLOOR - 1; y >= ybottom; y--) {
                RecomputeActivation(type, y);
            }
        }

        /// <summary>
        /// We know for any floor what floor it connects to based on whether it is above
        /// or below the pipe floor - connecting floors are treated separately
        /// </summary>
        private void RecomputeActivation(RangeType type, int y)
        {
            Floor floor = _ranges.GetFloor(y);
            if (floor == null) {
                Logger.Error("Invalid floor: " + y);
                return;
            }

            // The floor a given range type connects to
            int tofloor = y < PIPE_FLOOR ? y + 1 : y - 1;
            List<Range> toprangesUnsafe = floor.GetRangesUnsafe(type);
            for (int j = 0, len = toprangesUnsafe.Count; j < len; j++)
            {
                var range = toprangesUnsafe[j];

                // We don't count empty ranges; a range a compressor stands on is fed by it
                bool active = (range.nodes.Count > 0 && CheckIsAnyFloorConnectionActive(range, tofloor)) || HasBuiltCompressor(range);
                range.infraactive = active;                
            }
        }

        /// <summary>
        /// HVAC has no range on the pipe floor to connect down to: a built compressor feeds the
        /// range it stands on.
        /// </summary>
        private bool HasBuiltCompressor(Range range)
        {
            for (int x = range.left; x <= range.right; x++)
            {
                Entity e = Game.ctx.board.grid.FindEntityOrNull(new GridPos(x, range.y));
                if (e != null && e.components.closet != null && e.config.closet.special == ClosetConfig.SpecialAction.Compressor
                    && e.components.closet.ProvidesUtilityOfType(range.type) && !e.components.placement.NeedsToBeBuilt())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check if a ranges node is connected to anything at the @floor level - and then check if that range is active
        /// </summary>
        /// <param name="range"></param>
        /// <param name="tofloor"></param>
        /// <returns></returns>
        private bool CheckIsAnyFloorConnectionActive(Range range, int tofloor)
        {
            foreach (var fromnode in range.nodes)
            {
                foreach (var conn in fromnode.connectors)
                {
                    // Get the entity associated with this connection and check if it is built.
                    // If it isn't an entity we assume it is built
                    Entity e = Game.ctx.entityman.Find(conn.eid);
                    // An entity id that resolves to nothing, or to something that isn't a closet,
                    // is treated as a built connection.
                    if (e != null && e.components.closet != null && e.components.placement.NeedsToBeBuilt())
                    {
                        // Closet is not built - it doesn't count as a connection
                        continue;
                    }

                    RangeNode other = conn.GetOtherEndpointOrNull(fromnode);
                    // Only connectors that reach the neighbouring floor toward the pipe floor
                    // count; sideways links are ignored.
                    if (other == null || other.pos.y != tofloor)
                    {
                        // It's not vertical, so it isn't a true portal connection or the other
                        // node is not on the floor we are checking for activation of, so just ignore it
                        continue;
                    }

                    Range toprange = other.range;
                    if (toprange != null && toprange.infraactive)
                        return true;
                }
            }
            return false;
        }

        private void OnAfterConstructionFinished(GameEvent gev)
        {
            Entity e = Game.ctx.entityman.Find(gev.eid);
            if (e == null || e.config.unit == null)
            {
                return;
            }

            if (e.config.closet != null) {
                e.components.closet.OnAfterClosetPlaced();

                foreach (var pair in e.config.closet.provides) {
                    // RunHookup already loops over every provided type, so running it once per
                    // pair repeats hookups that EnsureHookup then skips as already connected.
                    RunHookup(EnsureHookup, e);
                    UpdateClosetOnPipeChange(pair.type, e.components.placement.GetGridPosition(), true);
                }

                foreach (var utilityPair in e.config.closet.provides) {
                    // Activation is recomputed after all hookups so every new connector is seen,
                    // then supply and display are refreshed.
                    RecomputeActivation(utilityPair.type);
                }

                stats.RecomputeAvailable();
                display.RegenerateAllPipes();
            } else if (e.config.unit.needutilities != null) {
                stats.RecomputeNeededAndClaimed();
            }
        }

    }
}
