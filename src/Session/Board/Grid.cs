using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Util;
using MideTra.Util;
using UnityEngine;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Services.Settings;
using Game.Systems.Requirements;

namespace Game.Session.Board {
	public class Grid : SubManager<BoardManager>, ISaveLoadProvider, ISaveLoadObserver {
		/// <summary>
		/// A callback delegate containing the current floor index
		/// </summary>
		public delegate void GridFloorFn(int floorindex);

		/// <summary>
		/// A callback delegate containing the current grid position
		/// </summary>
		public delegate void GridPosFn(GridPos gridpos);

		/// <summary>
		/// The size of the grid cell
		/// </summary>
		public static readonly Vector2 CELLSIZE = new Vector2(50, 150);

		private GridCell[] _cells;

		private BoardManager _board;

		// map data
		private GridPos _mapsize = new GridPos();
		private GridPos _origin = new GridPos();
		
		// map properties
		public int mapleft { get { return -_origin.x; } }
		public int mapbottom { get { return -_origin.y; } }
		public int mapright { get { return _mapsize.x - _origin.x; } }
		public int maptop { get { return _mapsize.y - _origin.y; } }

		// map size
		public int mapwidth { get { return _mapsize.x; } }
		public int mapheight { get { return _mapsize.y; } }
		public int mapcellcount { get { return _mapsize.x * _mapsize.y; } }
		
		// listeners
		public Listeners<GridCell> onFloorChanged { get; private set; }
		
		public void Initialize(BoardManager board) {
			_board = board;

			// The map stores a size plus an origin offset so that grid coordinates can be
			// negative. The left and bottom bounds become the origin shift.
			BoardBoundaries bounds = Game.ctx.scenario.board.board;
			_mapsize = new GridPos(bounds.width, bounds.height);
			_origin = new GridPos(-bounds.left, -bounds.bottom);

			_cells = new GridCell[mapcellcount];
			for (var i = 0; i < mapcellcount; i++) {
				_cells[i] = new GridCell();
			}

			// Cells are created first, then initialized by iterating positions, so each cell
			// learns its own grid position.
			ForEachGridPos(pos => _cells[GridPosToGridIndex(pos)].Initialize(pos));

			onFloorChanged = new Listeners<GridCell>();
		}

		public void Release() {
			onFloorChanged.Clear();
			onFloorChanged = null;

			foreach (GridCell cell in _cells) { cell.Release(); }
			_cells = null;

			_board = null;
		}

		public GridCell FindGridCell(Entity e) {
			return FindGridCell(e.data.placement.gridpos);
		}

		public GridCell FindGridCell(GridPos pos) {
			// Throws or returns the wrong cell for positions outside the map; use
			// FindGridCellOrNull when the position may be off the map.
			return _cells[GridPosToGridIndex(pos)];
		}

		public GridCell FindGridCell(int index) {
			return _cells[index];
		}

		public GridCell FindGridCell(GridPosF pos) {
			return _cells[GridPosToGridIndex((GridPos)pos)];
		}

		public GridCell FindGridCellOrNull(Entity e) {
			return FindGridCellOrNull(e.data.placement.gridpos);
		}

		public GridCell FindGridCellOrNull(GridPos pos) {
			return IsGridPosValid(pos) ? FindGridCell(pos) : null;
		}

		public Entity FindEntityOrNull(GridPos pos) {
			GridCell cell = FindGridCellOrNull(pos);
			return cell != null && cell.hasUnit ? Game.ctx.entityman.Find(cell.unitId) : null;
		}

		public int GridPosToGridIndex(int gridx, int gridy) {
			int shiftx = gridx + _origin.x;
			int shifty = gridy + _origin.y;
			// Row-major index over the map shifted by the origin. With width 10 and origin (5, 2),
			// grid (-5, -2) maps to 0 and (0, 0) maps to 25. There is no bounds check;
			// out-of-range positions give wrong or out-of-array indices.
			return shifty * _mapsize.x + shiftx;
		}

		public int GridPosToGridIndex(GridPos gridpos) {
			int shiftx = gridpos.x + _origin.x;
			int shifty = gridpos.y + _origin.y;
			return shifty * _mapsize.x + shiftx;
		}

		/// <summary>
		/// Assumption: the origin is always at the bottom left corner
		/// </summary>
		public bool IsGridPosValid(GridPos gridpos) {
			int shiftx = gridpos.x + _origin.x;
			int shifty = gridpos.y + _origin.y;
			return shiftx >= 0 && shifty >= 0 && shiftx < _mapsize.x && shifty < _mapsize.y;
		}

		public bool IsFloorValid(int floor) {
			int shifty = floor + _origin.y;
			return shifty >= 0 && shifty < _mapsize.y;
		}

		public WorldPos GridPosToWorldPos(GridPos gridpos) {
			return new WorldPos(gridpos.x * CELLSIZE.x, gridpos.y * CELLSIZE.y);
		}

		public WorldPos GridPosFToWorldPos(GridPosF gridpos) {
			return new WorldPos(gridpos.x * CELLSIZE.x, gridpos.y * CELLSIZE.y);
		}

		public GridPos WorldPosToGridPos(WorldPos worldpos) {
			return new GridPos( (int) Mathf.Floor(worldpos.x / CELLSIZE.x), (int) Mathf.Floor(worldpos.y / CELLSIZE.y) );
		}

		public GridPosF WorldPosToGridPosFSnapping(WorldPos worldpos) {
			return new GridPosF(Mathf.Floor(worldpos.x / CELLSIZE.x), Mathf.Floor(worldpos.y / CELLSIZE.y));
		}

		public GridPosF WorldPosToGridPosFNotSnapping(WorldPos worldpos) {
			return new GridPosF(worldpos.x / CELLSIZE.x, worldpos.y / CELLSIZE.y);
		}

		public void ForEachFloor(GridFloorFn proc) {
			for (int floor = mapbottom; floor < maptop; floor++) {
				proc(floor);
			}
		}

		public void ForEachGridCell(int floorindex, Action<GridCell> proc) {
			for (int x = mapleft; x < mapright; x++) {
				GridCell cell = FindGridCell(new GridPos(x, floorindex));
				proc(cell);
			}
		}

		public void ForEachGridCell(Action<GridCell> proc) {
			foreach (GridCell cell in _cells) {
				proc(cell);
			}
		}

		public void ForEachGridCellWithFloor(Action<GridCell> proc) {
			foreach (GridCell cell in _cells) {
				if (cell.hasFloor) {
					proc(cell);
				}
			}
		}

		public void ForEachGridCellWithFloor(int floorindex, Action<GridCell> proc) {
			for (int x = mapleft; x < mapright; x++) {
				GridCell cell = FindGridCell(new GridPos(x, floorindex));
				if (cell.hasFloor) {
					proc(cell);
				}
			}
		}

		public void ForEachGridCellRecolorizable(Action<GridCell> proc) {
			foreach (GridCell cell in _cells) {
				if (cell.isRecolorizable) {
					proc(cell);
				}
			}
		}

		public void ForEachGridPos(int floorindex, GridPosFn proc) {
			for (int x = mapleft; x < mapright; x++) {
				proc(new GridPos(x, floorindex));
			}
		}

		public void ForEachGridPos(GridPosFn proc) {
			for (int y = mapbottom; y < maptop; y++) {
				for (int x = mapleft; x < mapright; x++) {
					proc(new GridPos(x, y));
				}
			}
		}

		public void ForEachGridPos(GridPosFn proc, int padding) {
			for (int y = mapbottom + padding, maxy = maptop - padding; y < maxy; y++) {
				for (int x = mapleft + padding, maxx = mapright - padding; x < maxx; x++) {
					proc(new GridPos(x, y));
				}
			}
		}

		public List<Entity> CollectFloorEntities(int floorindex, Predicate<Entity> test, List<Entity> results = null) {
			EntityManager entityman = Game.ctx.entityman;
			if (results == null) {
				results = new List<Entity>();
			} else {
				results.Clear();
			}

			// Multi-cell units occupy adjacent cells with the same id. Remembering the last id
			// keeps a unit from being added once per cell in a row. A unit whose cells are
			// separated by another unit would still be added twice.
			int prevent = 0;

			for (int x = mapleft; x < mapright; x++) {
				var gridpos = new GridPos(x, floorindex);
				GridCell cell = FindGridCell(gridpos);
				int eid = cell.unitId;
				if (eid != 0 && eid != prevent) {
					Entity e = entityman.Find(eid);
					if (e != null && test(e)) {
						results.Add(e);
					}
					prevent = eid;
				}
			}

			return results;
		}

		public GridCell FindEntrance() {
			for (int x = mapleft; x < mapright; x++) {
				// The entrance is the leftmost cell with a floor on ground floor 0.
				GridCell cell = FindGridCell(new GridPos(x, 0));
				if (cell.hasFloor) {
					return cell;
				}
			}
			return null;
		}

		public bool CanAddFloor(GridPos gridpos, EntityTemplate template, out bool alreadyPlaced) {
			alreadyPlaced = false;
			if (!IsGridPosValid(gridpos) || template.placement == null) {
				return false;
			}

			// The cheat skips all placement rules but still requires a valid position and a
			// placement template.
			if (Game.serv.globals.settings.cheats.allowplacementanywhere) {
				return true;
			}

			GridCell cell = FindGridCell(gridpos);
			return cell.CanAddFloor(template, template.placement.reqs, out alreadyPlaced);
		}

		/// <summary>
		/// Add a new floor at the grid position
		/// </summary>
		public void AddFloor(GridPos gridpos, bool instant, FloorType ft = FloorType.Default) {
			GridCell cell = FindGridCell(gridpos);
			cell.AddFloor(ft);
			// Endcaps are updated before the wall, because UpdateWall decides from hasEndcapAny
			// whether a wall must exist.
			UpdateEndcapsAround(gridpos);
			UpdateWall(cell);

			// UpdateWall has just created the wall, since the cell now has a floor, so wallId is
			// set here.
			Entity e = Game.ctx.entityman.Find(cell.wallId);
			e.components.placement.StartBuilding(instant);
		}

		/// <summary>
		/// Clearing floor at the grid position
		/// </summary>
		public void ClearFloor(GridCell cell, bool shutdown) {
			cell.RemoveFloor();
			if (shutdown) {
				// During shutdown neighbors are not touched; the endcap is reset with a null grid
				// and a zero position.
				cell.UpdateEndcap(null, new GridPos(0, 0));
			} else {
				UpdateEndcap(cell.pos, false);
				UpdateEndcapsAround(cell.pos);
			}
			UpdateWall(cell);
		}

		private void UpdateEndcapsAround(GridPos pos) {
			UpdateEndcap(pos.Add(-1, 0), true); // left
			UpdateEndcap(pos.Add(1, 0), true); // right
			// Cells above are refreshed only at ground level or above, and the cell below only at
			// ground level or below. On floor 0 both directions are updated.
			if (pos.y >= 0) {
				UpdateEndcap(pos.Add(-1, 1), true); // up left
				UpdateEndcap(pos.Add(0, 1), true); // up
				UpdateEndcap(pos.Add(1, 1), true); // up right
			}
			if (pos.y <= 0) {
				UpdateEndcap(pos.Add(0, -1), true); // down
			}
		}

		public bool CanSetWallpaper(GridPos pos, WallpaperConfig wallpaper) {
			GridCell cell = FindGridCell(pos);
			if (!cell.hasWall) {
				return false;
			}
			// Tall lobby cells accept only wallpapers of the matching lobby type, regardless of
			// unit or wall state.
			if (cell.floorType != FloorType.Default) {
				return CanSetWallpaperSpecial(cell, wallpaper);
			}
			if (cell.hasUnit) {
				Entity e = Game.ctx.entityman.Find(cell.unitId);
				// Clearing wallpaper is allowed under any unit; setting one requires the unit to
				// allow wallpaper underneath.
				if (wallpaper.id == WallpaperConfig.NO_WALLPAPER_ID) {
					return true;
				} else if (!e.config.placement.allowswallpaperunder) {
					return false;
				}
			}
			Entity wall = Game.ctx.entityman.Find(cell.wallId);
			if (wall.components.placement.NeedsToBeBuilt()) {
				return false;
			}
			string wallpaperid = wall.data.floor.wallpaperid;
			// Reapplying the wallpaper the wall already has is rejected.
			return wallpaper.id != wallpaperid;
		}

		private bool CanSetWallpaperSpecial(GridCell cell, WallpaperConfig wallpaper) {
			if (cell.floorType == FloorType.TallLobbyBottom) {
				return wallpaper.lobbytype == WallpaperConfig.LobbyType.Bottom;
			} else if (cell.floorType == FloorType.TallLobbyMiddle || cell.floorType == FloorType.TallLobbyTop) {
				return wallpaper.lobbytype == WallpaperConfig.LobbyType.MiddleOrTop;
			}
			return false;
		}

		public void SetWallpaper(GridPos pos, WallpaperConfig wallpaper) {
			bool notinvalidated = wallpaper.id == WallpaperConfig.NO_WALLPAPER_ID;

			GridCell cell = FindGridCell(pos);
			Entity wall = Game.ctx.entityman.Find(cell.wallId);
			// A missing wall is silently fine when clearing wallpaper and logged as an error only
			// when setting one.
			if (wall == null && notinvalidated) {
				return;
			}

			if (wall == null) {
				Logger.Error("Missing wall while setting wallpaper at " + pos);
				return;
			}

			wall.data.floor.wallpaperid = wallpaper.id;
			UpdateWall(cell, true);
		}

		private void UpdateWall(GridCell cell) {
			UpdateWall(cell, false);
		}

		public void UpdateWall(GridCell cell, bool checkNeighbors) {
			// A wall entity exists exactly when the cell has a floor or an endcap; otherwise it is
			// destroyed.
			if (cell.hasFloor || cell.hasEndcapAny) {
				// a wall is required if (1) there is an endcap, and/or (2) there is a floor; in this case, create a wall if it doesn't exist
				if (!cell.hasWall) {
					CreateWallEntity(cell);
				}
				UpdateWallSprite(cell);
				if (checkNeighbors) {
					// Horizontal neighbors are redrawn because their sprites depend on this cell's
					// wallpaper.
					TryUpdateNeighborSprite(cell, -1, 0);
					TryUpdateNeighborSprite(cell, 1, 0);
				}
			} else if (cell.hasWall) {
				// there is no floor, so a wall entity cannot exist
				DestroyWallEntity(cell);
			}
			
			// Fires on every call, including when nothing changed.
			this.onFloorChanged.Invoke(cell);
		}

		/// <summary>
		/// Update the neighbor's wall sprite if it has a wall entity
		/// </summary>
		private void TryUpdateNeighborSprite(GridCell cell, int dx, int dy) {
			GridCell neighbor = FindGridCellOrNull(cell.pos.Add(dx, dy));
			if (neighbor != null && neighbor.hasWall) {
				UpdateWallSprite(neighbor);
			}
		}

		/// <summary>
		/// Update the endcap sprite variants
		/// </summary>
		private void UpdateEndcap(GridPos pos, bool updatewall) {
			GridCell cell = FindGridCellOrNull(pos);
			if (cell != null) {
				cell.UpdateEndcap(this, pos);
				if (updatewall) {
					UpdateWall(cell);
				}
			}
		}

		private void CreateWallEntity(GridCell cell) {
			WorldPos pos = GridPosToWorldPos(cell.pos);
			Entity e = _board.CreateEntity("floor-base", pos, true, null);
			cell.SetWallId(e.id);
		}

		private void UpdateWallSprite(GridCell cell) {
			Entity e = Game.ctx.entityman.Find(cell.wallId);
			e.components.floor.UpdateWallpaper(cell);
		}

		private void DestroyWallEntity(GridCell cell) {
			Entity e = Game.ctx.entityman.Find(cell.wallId);
			// The id is cleared before the destroy call, so the cell no longer references the
			// entity while it is torn down.
			cell.ClearWallId();
			if (e != null) {
				_board.DestroyEntity(e, true, "destroy-wall");
			}
		}

		public void DebugUpdateAllEndcaps() {
			ForEachGridCell(cell => {				
				if (cell.hasAnything) {
					UpdateEndcapsAround(cell.pos);
				}
			});
		}

		//
		// insertion (for entities)
		//

		private GridCell.GridAddResult CanInsertIntoCell(GridPos pos, EntityTemplate tmpl, PlacementRequirements reqs, GridPos root) {
			if (!IsGridPosValid(pos)) {
				return GridCell.GridAddResult.FailOutOfBounds;
			}

			GridCell cell = FindGridCell(pos);
			GridCell.GridAddResult result = GridUtil.ValidateFloorPlacement(cell, tmpl);
			// Floor placement is validated before the cell's own unit checks, and the first
			// failure is returned.
			if (result != GridCell.GridAddResult.Success)
			{
				return result;
			}

			return cell.CanAddUnit(tmpl, reqs, root);
		}

		private void DoInsertIntoCell(Entity e, GridPos root, GridPos pos) {
			GridCell cell = FindGridCell(pos);
			int eid = e.id;
			bool isfloor = false;
			FloorType ft = FloorType.Default;
			if (e.config.placement.hasFloorTypeOverrides) {
				// Only footprint cells with a floor-type override become floors. Their endcaps and
				// those of their neighbors then change, just as in AddFloor.
				FloorTypeOverride o = e.config.placement.floortypes.FindOverrideByPosition(root, pos);
				if (o != null) {
					isfloor = true;
					ft = o.type;
				}
			}
			cell.AddUnit(eid, isfloor, ft);
			if (isfloor) {
				UpdateEndcap(pos, false);
				UpdateEndcapsAround(pos);
			}
			UpdateWall(cell, true);
		}

		private void DoRemoveFromCell(Entity e, GridPos root, GridPos pos, bool shutdown) {
			GridCell cell = FindGridCell(pos);
			// The removal treats every cell as a floor whenever the entity has any overrides,
			// unlike the per-position check used on insert.
			bool isfloor = e.config.placement.hasFloorTypeOverrides;
			cell.RemoveUnit(isfloor, FloorType.Default);
			// During shutdown only the cell data is cleared; endcaps and walls are left as they
			// are.
			if (!shutdown) {
				if (isfloor) {
					UpdateEndcap(pos, false);
					UpdateEndcapsAround(pos);
				}
				UpdateWall(cell, true);
			}
		}

		public GridCell.GridAddResult CanInsertIntoFootprint(GridPos root, EntityTemplate template, PlacementRequirements reqs) {
			// Footprint grows right and up from the root: a 2x3 size at (4, 1) covers x 4–5, y
			// 1–3. The scan returns the first failing cell.
			var size = template.placement.size;

			var cap = root;
			for (int y = root.y, maxy = root.y + size.y; y < maxy; y++) {
				cap.y = y;
				for (int x = root.x, maxx = root.x + size.x; x < maxx; x++) {
					cap.x = x;
					GridCell.GridAddResult result = CanInsertIntoCell(cap, template, reqs, root);
					if (result != GridCell.GridAddResult.Success) {
						return result;
					}
				}
			}

			return GridCell.GridAddResult.Success;
		}

		public void DoInsertIntoFootprint(GridPos root, Entity e) {
			var size = e.config.placement.size;

			var cap = root;
			for (int y = root.y, maxy = root.y + size.y; y < maxy; y++) {
				cap.y = y;
				for (int x = root.x, maxx = root.x + size.x; x < maxx; x++) {
					cap.x = x;
					DoInsertIntoCell(e, root, cap);
				}
			}
		}

		public void DoRemoveFromFootprint(GridPos root, Entity e, bool shutdown) {
			var size = e.config.placement.size;

			var cap = root;
			for (int y = root.y, maxy = root.y + size.y; y < maxy; y++) {
				cap.y = y;
				for (int x = root.x, maxx = root.x + size.x; x < maxx; x++) {
					cap.x = x;
					DoRemoveFromCell(e, root, cap, shutdown);
				}
			}
		}

		public void MarkClearanceReservation(GridPos root, Entity e, bool mark) {
			foreach(FloorTypeOverride o in e.config.placement.clearancetypes) {
				// Marking changes Default cells to the override type; unmarking changes cells of
				// that type back to Default. Cells of any other type are left alone, and
				// out-of-map cells are skipped.
				FloorType type = mark ? FloorType.Default : o.type;
				FloorType newtype = mark ? o.type : FloorType.Default;
				var start = root.Add(o.start);
				var size = o.size;
				for (int y = start.y, ymax = start.y + size.y; y < ymax; y++) {
					for (int x = start.x, xmax = start.x + size.x; x < xmax; x++) {
						GridCell cell = FindGridCellOrNull(new GridPos(x, y));
						if (cell != null) {
							if (cell.floorType == type) {
								cell.OverwriteClearance(newtype);
							}
						}
					}
				}
			}
		}

		//
		// world/editor mouse picking
		//
		public GridCell PickCellUnderCursor(WorldPos worldpos) {
			GridPos gridpos = WorldPosToGridPos(worldpos);
			if (!IsGridPosValid(gridpos)) {
				return null;
			}

			return FindGridCell(gridpos);
		}

		/// <summary>
		/// Find the selectable entity at the cursor's world position
		/// </summary>
		public Entity PickEntityUnderCursor(WorldPos worldpos) {
			GridCell cell = PickCellUnderCursor(worldpos);
			if (cell == null) {
				return null;
			}

			GridPosF gridpos = WorldPosToGridPosFSnapping(worldpos);

			// Peeps take priority over units and walls under the cursor.
			Entity pick = Game.ctx.board.peeppos.FindPeepUnderCursor(gridpos, worldpos);
			if (pick != null) {
				return pick;
			}

			Entity closestEntity = null;
			float closestDepth = float.PositiveInfinity; // far away
			// A unit takes precedence over the wall behind it; only one candidate is ever checked,
			// so the depth comparison picks that one or none.
			int entityId = cell.hasUnit ? cell.unitId : (cell.hasWall ? cell.wallId : 0);
			if (entityId != 0) {
				Entity e = Game.ctx.entityman.Find(entityId);
				float depth = GetEntityDepthIfSelectable(e, entityId);
				if (depth < closestDepth) {
					closestDepth = depth;
					closestEntity = e;
				}
			}

			return closestEntity;
		}

		private float GetEntityDepthIfSelectable(Entity e, int eid) {
			if (e != null && e.config.selection != null && e.config.selection.selectable) {
				return e.config.selection.FindSelectionDepth();
			} else {
				if (e == null) {
					Logger.Warning("Missing entity id " + eid);
				}
				// Infinite depth means "not selectable", so the comparison in the caller never
				// picks it.
				return float.PositiveInfinity;
			}
		}

		//
		// save/load
		//
		// grid has fields:
		// -> cells: cell data flattened as an array
		//

		public Hashtable Save() {
			Hashtable data = new Hashtable();
			// Only cells flagged as needing saving are written, so loading leaves every other cell
			// in its initialized state.
			data["cells"] = new ArrayList(
				_cells
					.Where(cell => cell.needsToBeSaved)
					.Select(cell => cell.Save())
					.ToArray()
			);
			return data;
		}

		public void Load(Hashtable data) {
			if (data.ContainsKey("cells")) {
				var cells = Game.serv.serializer.Deserialize(data["cells"], typeof(ArrayList)) as ArrayList;
				if (cells != null) {
					for (int i = 0, n = cells.Count; i < n; i++) {
						var def = cells[i] as Hashtable;
						SaveLoadUtils.DeserializeSingleKey(def, "pos", (GridPos p) => {
							// Each saved cell carries its own position, so order in the array does
							// not matter.
							GridCell cell = FindGridCellOrNull(p);
							cell.Load(def);
						});
					}
				}
			}
		}

		public void OnBeforeSave() {

		}

		public void OnAfterLoad() {
			EntityManager em = Game.ctx.entityman;			
			foreach (var cell in _cells) {
				// References to entities that failed to load are dropped, so later lookups do not
				// return null entities.
				if (cell.hasUnit && !em.ContainsEntityWithId(cell.unitId)) {
					cell.RemoveUnit(true, FloorType.Default);
				}
				if (cell.hasWall && !em.ContainsEntityWithId(cell.wallId)) {
					cell.ClearWallId();
				}
				if (cell.hasWall) {
					UpdateWallSprite(cell); // update sprite after board loaded
				}
			}
		}

	}
}
