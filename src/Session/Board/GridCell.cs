using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Requirements;
using System.Collections;

namespace Game.Session.Board
{
  /// <summary>
  /// One board cell: its floor, unit id, wall id and edge cap, all held in the serializable _data
  /// struct.
  /// </summary>
  public class GridCell : ISaveLoadProvider
  {
    // Spatial
    public GridPos pos;

    // Data
    private GridCellData _data;

    public GridCell() {}

    public void Initialize(GridPos pos) { this.pos = pos; }

    /// <summary>
    /// Resets the cell for reuse. The cap is left as is, so it must be recomputed through
    /// UpdateEndcap.
    /// </summary>
    public void Release() {
      ResetVariables();
      pos.x = pos.y = 0;
    }

    private void ResetVariables()
    {
      _data.hasFloor = false;
      _data.floorType = FloorType.Default;
      _data.unitId = 0;
      _data.wallId = 0;
    }

    // Data Accessors
    public bool hasUnit
        => _data.unitId != 0;
    public bool hasWall
        => _data.wallId != 0;
    public bool hasFloor
        => _data.hasFloor;
    public bool hasLobby =>
        _data.hasFloor && (_data.floorType == FloorType.TallLobbyBottom ||
                           _data.floorType == FloorType.TallLobbyMiddle ||
                           _data.floorType == FloorType.TallLobbyTop);
    /// <summary>
    /// The two lower lobby cells have open space above a floor, so they hold nothing up; the top
    /// lobby cell and all other floors do.
    /// </summary>
    public bool supporting =>
        _data.hasFloor && floorType != FloorType.TallLobbyBottom &&
        floorType != FloorType.TallLobbyMiddle;
    /// <summary>
    /// Counts as interior only for normal floors and lobbies; skybridges, rooftop units and
    /// reserved cells are outside.
    /// </summary>
    public bool inside => hasFloorNormal ||
                          hasLobby;
    public bool hasEndcapLeftRight =>
        _data.cap == Endcap.Left || _data.cap == Endcap.Right;
    public bool hasEndcapAny => _data.cap != Endcap.None;
    public bool hasAnything => hasFloor || hasEndcapAny || hasUnit;
    public FloorType floorType => _data.floorType;
    public bool isReserved =>
        _data
            .floorType == FloorType.Reserved;
    public bool hasFloorNormal => _data.hasFloor &&
                                  _data.floorType ==
                                      FloorType
                                          .Default;
    public bool hasFloorTinting => _data.hasFloor &&
                                   (_data.floorType == FloorType.RooftopUnit ||
                                    _data.floorType == FloorType.Skybridge);

    public bool isRecolorizable =>
        hasEndcapAny ||
        hasFloorTinting;

    public GridCell GetLeftNeighbor()
        => ctx.board.grid.FindGridCellOrNull(pos.Add(-1, +0));
    public GridCell GetRightNeighbor()
        => ctx.board.grid.FindGridCellOrNull(pos.Add(+1, +0));
    public GridCell GetUpNeighbor()
        => ctx.board.grid.FindGridCellOrNull(pos.Add(+0, +1));
    public GridCell GetDownNeighbor()
        => ctx.board.grid.FindGridCellOrNull(pos.Add(+0, -1));

    /// <summary>
    /// True when this skybridge cell's left neighbour is interior or empty. It is false when no
    /// left neighbour exists.
    /// </summary>
    public bool skybridgeLeftEnd =>
        GetLeftNeighbor() is GridCell cell && floorType ==
            FloorType.Skybridge && (cell.inside || !cell.hasFloor);

    public bool skybridgeRightEnd =>
        GetRightNeighbor() is GridCell cell &&
        floorType == FloorType.Skybridge && (cell.inside || !cell.hasFloor);

    public int unitId =>
        _data.unitId;
    public int wallId => _data.wallId;
    public bool hasEndcapLeft => _data.cap == Endcap.Left;
    public bool hasEndcapRight => _data.cap == Endcap.Right;
    public Endcap getEndcapType => _data.cap;

    /// <summary>
    /// Fails with alreadyPlaced set when the cell already has a floor or a unit. A null reqs means
    /// there are no extra rules.
    /// </summary>
    internal bool CanAddFloor(EntityTemplate tmpl, PlacementRequirements reqs,
                              out bool alreadyPlaced)
    {
      if (_data.hasFloor || _data.unitId != 0) {
        alreadyPlaced = true;
        return false;
      }
      alreadyPlaced = false;
      return reqs == null || reqs.CanPlace(tmpl, this, pos);
    }

    /// <summary>
    /// Adding a floor clears the cap, since caps are only for empty cells next to floors.
    /// </summary>
    internal void AddFloor(FloorType ft =
                               FloorType.Default)
    {
      _data.hasFloor = true;
      _data.floorType = ft;
      _data.cap = Endcap.None;
    }

    /// <summary>
    /// Changes only the type; hasFloor and the cap stay as they are.
    /// </summary>
    public void OverwriteFloor(FloorType ft =
                                   FloorType.Default)
    {
      _data.floorType = ft;
    }

    public void OverwriteClearance(FloorType ft) { _data.floorType = ft; }

    internal void RemoveFloor()
    {
      _data.hasFloor = false;
      _data.floorType = FloorType.Default;
    }

    /// <summary>
    /// Recomputes the decorative cap of an empty cell from its left, right and lower neighbours.
    /// The cap is cleared first, so a cell with a floor, or a null grid, ends with None.
    /// </summary>
    internal void UpdateEndcap(Grid grid, GridPos pos) {
      _data.cap = Endcap.None;

      if (grid == null)
        return;

      if (hasFloor)
        return;

      var cloff = grid.FindGridCellOrNull(pos.Add(-1, 0));
      var croff = grid.FindGridCellOrNull(pos.Add(+1, 0));
      var cbott = grid.FindGridCellOrNull(pos.Add(0, -1));

      bool right = croff?.inside == true;
      bool left = cloff?.inside == true;
      bool bottom = cbott?.inside == true;

      // An interior cell below takes priority over the sides. This applies only above row 0.
      if (bottom && pos.y > 0) {
        _data.cap = (right && left)    ? Endcap.BottomTopLeftRight // XX_X
                    : right            ? Endcap.BottomRightTopLeft // _XXX
                    : left             ? Endcap.BottomLeftTopRight // XXX_
                                       : Endcap.BottomTopBoth;     // _X_
        return;
      }

      if (left || right) {
        // On a row below 0, a cell with interior cells on both sides gets a Left cap instead of
        // LeftRight.
        _data.cap = (right && left && pos.y >= 0) ? Endcap.LeftRight // X_X
                    : left ? Endcap.Left
                           : Endcap.Right; // _X or X_
        return;
      }

      // A cap sits on top of a skybridge end or rooftop unit only where the diagonal cell below on
      // that side is interior.
      if (cbott?.floorType != FloorType.Default &&
          cbott != null) // Below floor type isn't default
      {
        var lboff = grid.FindGridCellOrNull(pos.Add(-1, -1));
        var rboff = grid.FindGridCellOrNull(pos.Add(+1, -1));

        if (cbott.floorType == FloorType.Skybridge) {
          if (cbott.skybridgeLeftEnd && lboff?.inside == true) {
            _data.cap = Endcap.TopRight;
          } else if (cbott.skybridgeRightEnd && rboff?.inside == true) {
            _data.cap = Endcap.TopLeft;
          }
          return;
        }

        if (cbott.floorType == FloorType.RooftopUnit) {
          if (lboff?.inside == true) {
            _data.cap = Endcap.TopRight; // XX
          } else if (rboff?.inside == true) {
            _data.cap = Endcap.TopLeft; // XX
          }
          return;
        }
      }

      // Below row -1, a cell with a floor directly above it gets a pylon. Row -1 and row 0 get no
      // cap in this branch.
      if (pos.y < -1)
      {
        var tgrid = grid.FindGridCellOrNull(pos.Add(0, 1));
        if (tgrid?.hasFloor == true)
          _data.cap = Endcap.BasementPylon;
        return;
      } else if (pos.y > 0)
      {
        // Passes a side cap upward from the cell below. This depends on the cell below having
        // already been updated.
        var capbelow = cbott == null ? Endcap.None : cbott.getEndcapType;
        if (capbelow == Endcap.Left || capbelow == Endcap.LTopLeft)
          _data.cap = Endcap.TopLeft;
        else if (capbelow == Endcap.Right || capbelow == Endcap.LTopRight)
          _data.cap = Endcap.TopRight;
        else if (capbelow == Endcap.LTopBoth)
          _data.cap = Endcap.TopBoth;
      }
    }

    internal void SetWallId(int wallId) { _data.wallId = wallId; }

    internal void ClearWallId() { _data.wallId = 0; }

    public enum GridAddResult {
      Success = 0,
      FailOutOfBounds = 1,
      FailUnitExists = 2,
      FailAnyFloorNeeded = 3,
      FailFinishedFloorNeeded = 4,
      FailRequirements = 5,
      FailCantBuildInSkybridge = 6,
      FailCantBuildInLobby = 7,
      FailRequireLobbyCeiling = 8,
      FailRequireCeilingToHang = 9,
      FailRequireFloorToStand = 10,

      Unknown = 99
    }

    public GridAddResult
    CanAddUnit(EntityTemplate tmpl, PlacementRequirements reqs,
               GridPos root)
    {
      // The checks run in order and the first failure is returned, so a cell with no floor reports
      // a missing floor before an existing unit.
      if (tmpl.placement.reqfloor && !_data.hasFloor)
        return GridAddResult.FailAnyFloorNeeded;
      if (hasUnit)
        return GridAddResult.FailUnitExists;
      // For a finished floor, the cell's wall entity must exist and be fully built.
      if (tmpl.placement.reqfinishedfloor && !FloorBuilt(_data.wallId))
        return GridAddResult.FailFinishedFloorNeeded;
      if (reqs != null && !reqs.CanPlace(tmpl, this, root))
        return GridAddResult.FailRequirements;
      return GridAddResult.Success;
    }

    // Poorly-named - really checking if it's built
    public static bool FloorBuilt(int wallId) {
      // An id that finds no entity, such as 0 for a cell without a wall, is not built.
      var ent = ctx.entityman.Find(wallId);
      return ent != null && !ent.components.placement.NeedsToBeBuilt();
    }

    internal void AddUnit(int id, bool setFloor, FloorType ft) {
      _data.unitId = id;
      if (setFloor)
        _data.floorType = ft;
    }

    internal void RemoveUnit(bool resetFloor, FloorType ft) {
      _data.unitId = 0;
      if (resetFloor)
        _data.floorType = ft;
    }

    public override string ToString() => "[GridCell " + pos.ToString() + "]";

    /// <summary>
    /// Empty cells are skipped when saving. A reserved cell still has to be saved, because it has
    /// no floor yet still carries a type.
    /// </summary>
    internal bool needsToBeSaved => hasAnything || isReserved;

    public System.Collections.Hashtable Save() {
      var hash = new System.Collections.Hashtable();
      hash["pos"] = serv.serializer.Serialize(pos);
      hash["data"] = serv.serializer.Serialize(_data);
      return hash;
    }

    public void Load(System.Collections.Hashtable data) {
      // The saved position is read but thrown away; pos comes from Initialize.
      SaveLoadUtils.DeserializeSingleKey<GridPos>(data, "pos", p => {});
      SaveLoadUtils.DeserializeSingleKey<GridCellData>(
          data, "data", d => { _data = d; });
    }
  }
} // namespace Game.Session.Board
