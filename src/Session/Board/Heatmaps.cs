/*
 * Holds one float per grid cell for each heatmap type and moves those values over game time.
 * Heatmaps owns every Heatmap and advances them from the clock: each elapsed update period runs
 * one pass per map. Default maps spread toward their neighbours and then have entity contributions
 * stamped back in. Special maps are rebuilt from other maps, and maps that do not spread are
 * multiplied by a floor mask. Player create and destroy events stamp the affected entity at once
 * and run extra passes. At day change, maps copy into their configured target, and Save and Load
 * store each map's HeatmapData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;
using UnityEngine;

namespace Game.Session.Board {



    /// <summary>
    /// One grid of values addressed by GridPos. Every accessor resolves positions through the
    /// owning manager's grid, so Initialize must run before any of them.
    /// </summary>
    public class Heatmap {

        /// <summary>
        /// Indexed by grid index, and replaced as a whole object when Heatmaps.Load restores a
        /// save.
        /// </summary>
        public HeatmapData data;
        private Heatmaps _manager;
        /// <summary>
        /// Scratch list filled by _tempAdder while a footprint is walked; it is emptied again
        /// before GetValuesUnderEntityExpensive returns.
        /// </summary>
        private readonly List<float> _temp = new List<float>();

        public Heatmap() {
        }
        
        /// <summary>
        /// size must match the grid's cell count, because positions become array indexes through
        /// GridPosToGridIndex.
        /// </summary>
        public void Initialize(Heatmaps manager, HeatmapType type, int size, float defaultValue) {
            _manager = manager;
            data = new HeatmapData {type = type, values = new float[size], defaultValue = defaultValue};
            for (int i = 0, n = size; i < n; i++) {
                data.values[i] = data.defaultValue;
            }
        }

        /// <summary>
        /// Clears the type and manager link but keeps the values array; GetValue, SetValue and
        /// IncrementValue need _manager and cannot be used afterwards.
        /// </summary>
        public void Release() {
            data.defaultValue = 0;
            data.type = HeatmapType.DISABLED;
            _manager = null;
        }

        public HeatmapType type {
            get { return data.type; }
        }

        public HeatmapSettingsEntry FindSettings() {
            return Game.serv.globals.settings.heatmaps.FindByType(data.type);
        }

        /// <summary>
        /// The position must map to an index inside values, since no range check is made here.
        /// </summary>
        public float GetValue(GridPos pos) {
            int i = _manager.board.grid.GridPosToGridIndex(pos);
            return data.values[i];
        }

        public void SetValue(GridPos pos, float value) {
            int i = _manager.board.grid.GridPosToGridIndex(pos);
            data.values[i] = value;
        }

        public void IncrementValue(GridPos pos, float delta) {
            int i = _manager.board.grid.GridPosToGridIndex(pos);
            data.values[i] += delta;
        }
        
        public void SetToDefault() {
            float[] values = data.values;
            for (int i = 0, n = values.Length; i < n; i++) {
                values[i] = data.defaultValue;
            }
        }
        
        /// <summary>
        /// Copies over this map's length, so the source array must be at least as long.
        /// </summary>
        public void SetFrom(Heatmap from) {
            float[] fromvalues = from.data.values;
            float[] myvalues = data.values;
            for (int i = 0, n = myvalues.Length; i < n; i++) {
                myvalues[i] = fromvalues[i];
            }
        }
        
        /// <summary>
        /// With multiplier -1 this subtracts the other map, as the aesthetics update does with the
        /// ugliness map.
        /// </summary>
        public void AddFrom(Heatmap from, float multiplier) {
            float[] fromvalues = from.data.values;
            float[] myvalues = data.values;
            for (int i = 0, n = myvalues.Length; i < n; i++) {
                myvalues[i] += multiplier * fromvalues[i];
            }
        }

        private void _tempAdder(GridPos pos) {
            _temp.Add(GetValue(pos));
        }

        /// <summary>
        /// Gathers values in footprint order through the _tempAdder callback, then replaces the
        /// caller's list contents; the shared scratch list is left empty afterwards.
        /// </summary>
        public void GetValuesUnderEntityExpensive(Entity e, GridPos pos, ref List<float> results) {
            e.config.placement.ForEachFootprintPosition(Game.ctx.board.grid, pos, _tempAdder, true);
            results.Clear();
            results.AddRange(_temp);
            _temp.Clear();
        }
        
        /// <summary>
        /// Takes the maximum over the rectangle of config's size anchored at gridpos, skipping
        /// cells off the grid. For example, size 2x1 at (3,5) reads (3,5) and (4,5), and if neither
        /// is valid it returns onempty.
        /// </summary>
        public float GetMaxValueUnderEntity(GridPos gridpos, EntityTemplate config, float onempty) {
            float maximax = float.NegativeInfinity;
            bool found = false;
            Grid grid = Game.ctx.board.grid;
            GridPos entpos = config.placement.size;
            for (int y = gridpos.y, yn = gridpos.y + entpos.y; y < yn; y++) {
                for (int x = gridpos.x, xn = gridpos.x + entpos.x; x < xn; x++) {
                    GridPos pos = new GridPos(x,y);
                    if (grid.IsGridPosValid(pos)) {
                        float v = GetValue(pos);
                        if (v > maximax) {
                            found = true;
                            maximax = v;
                        }
                    }
                }
            }
            return found ? maximax : onempty;
        }
    }



    /// <summary>
    /// Owns all heatmaps and drives their updates, daily copies and persistence from clock ticks,
    /// player events and floor changes.
    /// </summary>
    public class Heatmaps : SubManager<BoardManager>, ISaveLoadProvider {

        /// <summary>
        /// Six update passes per calendar hour of simulated time.
        /// </summary>
        public readonly float updatePeriodGameSeconds = GameClock.SIM_SECONDS_PER_CALENDAR_HOUR / 6;
        
        /// <summary>
        /// One enum member gets no map. Map i is created with type (HeatmapType)i, so GetHeatmap
        /// depends on the types with maps being the values 0 to countHeatmaps-1.
        /// </summary>
        public readonly int countHeatmaps = ((HeatmapType[]) Enum.GetValues(typeof(HeatmapType))).Length - 1;
        internal BoardManager board;
        private List<Heatmap> _heatmaps;
        
        /// <summary>
        /// _temp is the write buffer for SpreadActivation, shared by all maps. _mask holds 1 on
        /// cells with a floor and 0 elsewhere.
        /// </summary>
        private float[] _temp;
        private float[] _mask;

        /// <summary>
        /// Every map starts at 0. The mask stays all zeros until a game-start event runs
        /// InitializeMask, so any non-spreading map updated before then is zeroed everywhere.
        /// </summary>
        public void Initialize(BoardManager manager) {
            board = manager;
            _heatmaps = new List<Heatmap>(countHeatmaps);
            
            for (int i = 0; i < countHeatmaps; i++) {
                var map = new Heatmap();
                map.Initialize(this, (HeatmapType)i, board.grid.mapcellcount, 0);
                _heatmaps.Add(map);
            }
            
            _temp = new float[board.grid.mapcellcount];
            _mask = new float[board.grid.mapcellcount];
            
            Game.ctx.events.AddListener(GameEventType.EntityAfterCreatedByPlayer, OnCreateDestroy);
            Game.ctx.events.AddListener(GameEventType.EntityAfterDestroyedByPlayer, OnCreateDestroy);
            Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, InitializeMask);
            Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, InitializeMask);
            Game.ctx.board.grid.onFloorChanged.Add(OnFloorChange);
            Game.ctx.clock.onClockTick.Add(OnClockTick);
        }

        public void Release() {
            Game.ctx.clock.onClockTick.Remove(OnClockTick);
            Game.ctx.board.grid.onFloorChanged.Remove(OnFloorChange);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, InitializeMask);
            Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, InitializeMask);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterDestroyedByPlayer, OnCreateDestroy);
            Game.ctx.events.RemoveListener(GameEventType.EntityAfterCreatedByPlayer, OnCreateDestroy);
            _temp = null;
            _mask = null;
            _heatmaps.ForEach(map => {
                map.Release();
            });
            _heatmaps.Clear();
            _heatmaps = null;
            board = null;
        }

        /// <summary>
        /// Runs one full pass per interval MathUtil.CountIntervals reports for this tick, so a
        /// large clock jump runs several passes and a short tick may run none.
        /// </summary>
        private void OnClockTick(float previousGameSeconds, float currentGameSeconds) {
            int n = MathUtil.CountIntervals(previousGameSeconds, currentGameSeconds, updatePeriodGameSeconds);
            for (int i = 0; i < n; i++) {
                UpdateHeatmaps();
            }
            // Daily copies follow this tick's update passes, so the copied values include them.
            if (Game.ctx.clock.DidDayChangeOnLastFrame()) {
                DoDailyCopies();
            }
        }

        /// <summary>
        /// Events without a position are logged and dropped, and positions outside the grid are
        /// ignored.
        /// </summary>
        private void OnCreateDestroy(GameEvent gev) {
            if (gev.pos == null) {
                Logger.Error("Invalid heatmap game event: "+gev);
                return;
            }
            GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(gev.pos.Value);
            if (cell == null) {
                return;
            }
            OnGridCellChanged(cell);
        }

        /// <summary>
        /// Looks up the entity occupying the cell and stamps its contribution into every map. It
        /// then runs that map's placementrefresh passes, so the change shows without waiting for
        /// the clock.
        /// </summary>
        private void OnGridCellChanged(GridCell cell) {
            Entity entity = Game.ctx.entityman.Find(cell.unitId);
            if ((entity == null) || (entity.components.heatmap == null)) {
                return;
            }
            
            for (int i = 0; i < countHeatmaps; i++) {
                Heatmap map = GetHeatmap((HeatmapType)i);
                AddEntityContributionToHeatmap(entity, map);
                HeatmapSettingsEntry settings = map.FindSettings();
                int n = settings.placementrefresh;
                for (int j = 0; j < n; j++) {
                    UpdateHeatmap(map.type);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole mask from floor state once the game starts, whether or not a save was
        /// loaded; the mask itself is not saved.
        /// </summary>
        private void InitializeMask(GameEvent gev) {
            for (int i = 0, n = board.grid.mapcellcount; i < n; i++) {
                if (board.grid.FindGridCell(i).hasFloor) {
                    _mask[i] = 1;
                } else {
                    _mask[i] = 0;
                }
            }
        }
        
        /// <summary>
        /// Keeps the single mask entry for this cell in step with later floor edits.
        /// </summary>
        private void OnFloorChange(GridCell cell) {
            int index = board.grid.GridPosToGridIndex(cell.pos);
            if (cell.hasFloor) {
                _mask[index] = 1;
            } else {
                _mask[index] = 0;
            }
        }
        
        public Heatmap GetHeatmap(HeatmapType type) {
            return _heatmaps[(int)(type)];
        }


        public void UpdateHeatmaps() {
            for (int i = 0; i < countHeatmaps; i++) {
                UpdateHeatmap((HeatmapType)i);
            }
        }

        /// <summary>
        /// The switch runs the map's configured update kind. Afterwards, maps whose settings do not
        /// spread are multiplied by the mask, which zeroes every cell without a floor.
        /// </summary>
        public void UpdateHeatmap(HeatmapType type) {
        
            Heatmap map = GetHeatmap(type);
       
            HeatmapSettingsEntry settings = map.FindSettings();
            if (settings == null) {
                Logger.Error("Missing heatmap definition for "+type);
                return;
            }

            switch (settings.update) {
            // Spreading runs first, so decay and smoothing cannot lower cells under a producing
            // entity below the level the stamp then sets.
            case HeatmapSettingsUpdateType.Default:
                SpreadActivation(map.data.values, settings);
                List<Entity> cached = Game.ctx.entityman.GetCachedHeatmapEntitiesUnsafe();
                int n = cached.Count;
                for (int i = 0; i < n; i++) {
                    AddEntityContributionToHeatmap(cached[i], map);
                }
                break;
            case HeatmapSettingsUpdateType.Special:
                DoSpecialHeatmapUpdate(map);
                break;
            case HeatmapSettingsUpdateType.None:
                break;
            default:
                Logger.Warning("Unknown update type: "+settings.update);
                break;
            }
            

            if (!settings.spreads) {
                for (int i = 0, n = board.grid.mapcellcount; i < n; i++) {
                    map.data.values[i] *= _mask[i];
                }
            }
        }



        /// <summary>
        /// Applies one entity's effect on one map. A positive value raises each footprint cell to
        /// at least that value (a maximum, not a sum), and a negative reduce lowers cells by its
        /// size, never below 0. For example, a cell at 0.5 with value 0.8 and reduce -0.2 becomes
        /// 0.8 and then 0.6.
        /// </summary>
        private void AddEntityContributionToHeatmap(Entity e, Heatmap map) {
            // If for some reason the entity doesn't have a placement, it won't affect the heatmap
            if ((e.components.heatmap != null) && (e.components.placement != null) && e.enabled) {
                HeatmapConfigEntry production = e.config.heatmap.FindProductionByType(map.type);
                if (production != null) {
                    float addval = production.value;
                    GridPos gridpos = e.data.placement.gridpos;
                    GridPos size = e.config.placement.size;
                    if (addval > 0 ) {
                        for (int y = gridpos.y, n = gridpos.y + size.y; y < n; y++) {
                            for (int x = gridpos.x, m = gridpos.x + size.x; x < m; x++) {
                                GridPos pos = new GridPos(x,y);
                                float oldval = map.GetValue(pos);
                                if (addval > oldval) {
                                    map.SetValue(pos, addval);
                                }
                            }
                        }
                    }
                    float reduce = production.reduce;
                    if (reduce < 0 ) {
                        for (int y = gridpos.y, n = gridpos.y + size.y; y < n; y++) {
                            for (int x = gridpos.x, m = gridpos.x + size.x; x < m; x++) {
                                GridPos pos = new GridPos(x,y);
                                float oldval = map.GetValue(pos);
                                float newval = Math.Max(0, oldval + reduce);
                                if (newval < oldval) {
                                    map.SetValue(pos, newval);
                                }
                            }
                        }
                    }
                }
                // Each matching special entry overwrites the footprint through
                // DoSpecialEntityUpdate, after any production effect.
                List<HeatmapType> specials = e.config.heatmap.special;
                for (int i = 0, n = specials.Count; i < n; i++) {
                    if (specials[i] == map.type) {
                        DoSpecialEntityUpdate(e, map);
                    }
                }
            }
        }

        /// <summary>
        /// Works only on cells one step inside the map edges, so the neighbour indexes at plus or
        /// minus 1 and plus or minus w stay inside the array. Edge cells are never written to
        /// _temp, so the final copy sets them to _temp's entries there, which stay at their initial
        /// 0.
        /// </summary>
        private void SpreadActivation(float[] values, HeatmapSettingsEntry settings) {
            Grid grid = board.grid;
            int w = grid.mapwidth;
            float addx = settings.addx;
            float addy = settings.addy;
            float mulx = settings.mulx;
            float muly = settings.muly;
            float mulself = settings.mulself;
            float addself = settings.addself;
            for (int y = grid.mapbottom + 1, maxy = grid.maptop - 1; y < maxy; y++) {
                // Per-row bonus that depends on y. For example, y 10, offset -4 and bonus 0.01
                // give 0.06; rows where the product is negative get 0.
                float extra = Math.Max(0.0f, (y + settings.floorbonusoffset) * settings.floorbonus);
                for (int x = grid.mapleft + 1, maxx = grid.mapright - 1; x < maxx; x++) {
                    // Slightly clunky, but we want to preserve the GridPos <-> Index invariants
                    int valueIndex = board.grid.GridPosToGridIndex(x,y);
                    // The candidate is the largest of the cell's own scaled value and its four
                    // neighbours scaled per axis. For example, self 0.2 with mulself 1, and a left
                    // neighbour of 0.9 with mulx 0.8, give 0.72.
                    float valueAtIndex = values[valueIndex]*mulself+addself;
                    float valueAbove = values[valueIndex - w]*muly+addy;
                    float valueBelow = values[valueIndex + w]*muly+addy;
                    valueAtIndex = valueAbove > valueAtIndex ? valueAbove : valueAtIndex;
                    valueAtIndex = valueBelow > valueAtIndex ? valueBelow : valueAtIndex;
                    float valueOnLeft = values[valueIndex - 1]*mulx+addx;
                    float valueOnRight = values[valueIndex + 1]*mulx+addx;
                    valueAtIndex = valueOnLeft > valueAtIndex ? valueOnLeft : valueAtIndex;
                    valueAtIndex = valueOnRight > valueAtIndex ? valueOnRight : valueAtIndex;
                    
                    valueAtIndex += extra;
                    valueAtIndex = valueAtIndex < 0 ? 0 : (valueAtIndex > 1 ? 1 : valueAtIndex);
                    
                    // Moves the cell only halfway toward the clamped candidate. Continuing the
                    // example, 0.2 becomes 0.2 + (0.72 - 0.2)/2 = 0.46.
                    float newValue = (valueAtIndex - values[valueIndex]) / 2 + values[valueIndex];
                    _temp[valueIndex] = newValue;
                }
            }
            // Reads use only the previous values and writes go to _temp, so the pass does not
            // depend on cell order.
            Array.Copy(_temp, values, _temp.Length);
        }

        /// <summary>
        /// Moves each configured map's day into its target and resets the source to its default.
        /// Maps run in index order, so in a chain where A copies to B and B to C, with A before B,
        /// C receives A's values.
        /// </summary>
        private void DoDailyCopies() {
            for (int i = 0; i < countHeatmaps; i++) {
                HeatmapType type = (HeatmapType)i;
                Heatmap map = GetHeatmap(type);
                var settings = map.FindSettings();
                if (settings.dailycopyto != HeatmapType.DISABLED) {
                    Heatmap copyto = GetHeatmap(settings.dailycopyto);
                    copyto.SetFrom(map);
                    map.SetToDefault();
                }
            }
        }
        
        /// <summary>
        /// Overwrites the whole footprint with one value taken from the entity's state; when no
        /// case sets a value, the map is untouched. SetValue does not clamp, so values outside 0 to
        /// 1 can be written here.
        /// </summary>
        private void DoSpecialEntityUpdate(Entity e, Heatmap map) {
            GridPos gridpos = e.data.placement.gridpos;
            GridPos size = e.config.placement.size;
            float? val = null;
            switch (map.type) {
            case HeatmapType.satisfactionHeatmap:
                val = e.data.unit.satvalue.current;
                break;
            case HeatmapType.profitabilityHeatmap:
                if (e.components.service != null) {
                    val = (e.components.service.CalculateProfitabilityFraction()).Clamp(-1, 1);
                }
                break;
            case HeatmapType.grimeHeatmap:
                val = -(e.data.unit.grime);
                break;
            case HeatmapType.trashHeatmap: {
                if (e.components.collector) {
                    var f = e.components.collector.fractionOccupied;
                    // Occupancy below half contributes 0; above that it scales to minus twice the
                    // fraction, so 0.75 gives -1.5.
                    val = f < 0.5 ? 0 : (-f) * 2;
                }
                break;
            }
            case HeatmapType.hotelCleanHeatmap: {
                if (e.config.hotelroom != null) {
                    var isDirty = Game.ctx.sim.hotel.IsRoomDirty(e);
                    val = 0.7f * (isDirty ? -1 : 1);
                }
                break;
            }
            case HeatmapType.hotelOccHeatmap: {
                if (e.config.hotelroom != null) {
                    var reservation = Game.ctx.sim.hotel.GetRoomReservationUnsafe(e);
                    // Counts as occupied only when a reservation exists and covers the current day
                    // number.
                    bool bReserved = reservation != null && reservation.IsReservedOnDay(Game.ctx.clock.currentDayNumber);
                    val = 0.7f * (bReserved ? 1 : 0);
                }
                break;
            }
            }
            if (val != null) {
                float v = val.Value;
                for (int y = gridpos.y, yn = gridpos.y + size.y; y < yn; y++) {
                    for (int x = gridpos.x, xn = gridpos.x + size.x; x < xn; x++) {
                        map.SetValue(new GridPos(x,y),v);
                    }
                }
            }
        }

        /// <summary>
        /// Aesthetics starts from the default, adds prettiness and subtracts ugliness. It reads
        /// whatever those maps hold at that moment, so index order decides whether it sees this
        /// pass's values or the previous pass's.
        /// </summary>
        private void DoSpecialHeatmapUpdate(Heatmap map) {
            switch (map.type) {
            case HeatmapType.aestheticsHeatmap: {
                Heatmap uglyMap = GetHeatmap(HeatmapType.uglinessHeatmap);
                Heatmap prettyMap = GetHeatmap(HeatmapType.prettinessHeatmap);
                map.SetToDefault();
                map.AddFrom(prettyMap, 1);
                map.AddFrom(uglyMap, -1);
                break;
            }
            }
        }
        
        /// <summary>
        /// Stores every map's data, including its type, as one serialized entry in a list under the
        /// key data.
        /// </summary>
        public Hashtable Save() {
            var mapDataArray = new ArrayList(_heatmaps.Select(map => (object)Game.serv.serializer.Serialize(map.data, false)).ToList());
            return new Hashtable {{ "data", mapDataArray }};
        }

        /// <summary>
        /// A missing or non-list entry leaves all maps unchanged. Each stored entry replaces the
        /// data object of the map matching its own recorded type.
        /// </summary>
        public void Load(Hashtable data) {
            if (!data.ContainsKey("data")) {
                return;
            }
            var mapDataArray = data["data"] as ArrayList;
            if (mapDataArray == null) {
                return;
            }
            foreach (var box in mapDataArray) {
                var d = (HeatmapData)Game.serv.serializer.Deserialize(box, typeof(HeatmapData));
                var heatmap = GetHeatmap(d.type);
                if (heatmap != null) {
                    heatmap.data = d;
                }
            }
        }
    }
} // namespace Game.Session.Board
