using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Input;
using Game.Session.Entities;
using Game.Services;
using Game.Systems.Events;
using MideTra.Util;
using UnityEngine;

namespace Game.Session.Board {
    /// <summary>
    /// Keeps building stats and reads or raises lot caps. Stats are recomputed lazily, at most once
    /// per Update after a change.
    /// </summary>
    public class SpaceTracker : SubManager<BoardManager>, ISaveLoadObserver {

        static readonly global::Game.Systems.TagList            PLAZA_TAGS  = new global::Game.Systems.TagList { "plaza" };

        BoardManager            _board;
        public BuildingStats    stats { get; private set; }
        bool _dirty;
        public global::MideTra.Util.Listeners onBuildingStatsChanged;
        public global::MideTra.Util.Listeners onLotBoundsChanged;

        public void Initialize(BoardManager board) {
            _board = board;
            _board.grid.onFloorChanged.Add(OnFloorChanged);
            stats = new BuildingStats();
            onBuildingStatsChanged = new global::MideTra.Util.Listeners();
            onLotBoundsChanged = new global::MideTra.Util.Listeners();
            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnGameStarted);
        }
        public void Release() {
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnGameStarted);
            onLotBoundsChanged.Clear();
            onBuildingStatsChanged.Clear();
            _board.grid.onFloorChanged.Remove(OnFloorChanged);
            _board = null;
        }
        public void Update() {
            if (_dirty) {
                _dirty = false;
                RecalculateBuildingStats();
            }
        }
        void OnGameStarted(GameEvent gev = null) {
            UpdateBuildingStats();
        }
        void OnFloorChanged(GridCell cell) {
            UpdateBuildingStats();
        }
        /// <summary>
        /// Only marks the stats dirty, so many floor changes in one frame cause one rescan.
        /// </summary>
        void UpdateBuildingStats() {
            _dirty = true;
        }
        void RecalculateBuildingStats() {
            // A fresh instance on every recalculation, so references held to the old stats go
            // stale.
            stats = new BuildingStats();
            _board.grid.ForEachGridCell(UpdateFloorCallback);
            onBuildingStatsChanged.Invoke();
            Game.serv.achievements.OnAfterFloorStatsChange();
        }

        void UpdateFloorCallback(GridCell cell) {
            int y = cell.pos.y;
            int x = cell.pos.x;
            if (cell.hasFloor) {
                stats.floorTiles++;
                if (y < stats.minFloor) {
                    stats.minFloor = y;
                }
                if (y > stats.maxFloor) {
                    stats.maxFloor = y;
                }
                if (x < stats.leftCap) {
                    stats.leftCap = x;
                }
                if (x > stats.rightCap) {
                    stats.rightCap = x;
                }
                // Ground floor is row 0; only units there count as plaza tiles.
                if (y == 0) {
                    stats.floorTilesGround++;
                }
            }

            if (y == 0 && cell.hasUnit) {
                Entity e = Game.ctx.entityman.Find(cell.unitId);
                if (e != null && e.config.unit != null && e.config.unit.tags != null && e.config.unit.tags.ContainsAtLeastOneOf(PLAZA_TAGS)) {
                    stats.plazaTiles++;
                }

            }

        }
        public int lotHeightCapCurrent { get {
            return Game.ctx.scenario.board.lot.top;
        } }
        public int lotHeightCapUpgraded { get {
            return _board.grid.maptop;
        } }
        /// <summary>
        /// Returns to the default input mode and closes HUD panels before the lot grows, then
        /// raises the lot top to the full map height.
        /// </summary>
        public bool UpgradeHeightCap() {
            DefaultInputMode.Start(false);
            Game.ctx.hud.hudmap.ForceCloseAll();

            Game.ctx.scenario.board.lot.top = _board.grid.maptop;
            onLotBoundsChanged.Invoke();
            UpdateBuildingStats();
            return true;
        }
        public int plazaCurrentTiles { get {
            return stats.plazaTiles;
        } }
        public int plazaUpgradeTiles { get {
            return Game.ctx.scenario.board.caps.plazaupgradetiles;
        } }
        public int lotFloorSpaceCapCurrent { get {
            return Game.ctx.scenario.board.lot.floorspacecap;
        } }
        public int lotFloorSpaceCapUpgraded { get {
            return Game.ctx.scenario.board.caps.floorspacemax;
        } }
        /// <summary>
        /// Strict, so reaching the cap exactly already counts as over.
        /// </summary>
        public bool IsFloorSpaceUnderCap { get {
            return stats.floorTiles < lotFloorSpaceCapCurrent;
        } }
        public bool UpgradeFloorSpaceCap() {
            Game.ctx.scenario.board.lot.floorspacecap = Game.ctx.scenario.board.caps.floorspacemax;
            UpdateBuildingStats();
            return true;
        }
        public void OnBeforeSave() {}
        public void OnAfterLoad() {
            OnGameStarted(null);
        }
    }
}
