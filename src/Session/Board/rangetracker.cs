using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Game.Session;
using Game.Session.Board;
using Game.Services;

namespace Game.Session.Board {

/// <summary>
/// Owns one Floor per board row and keeps ranges contiguous as pipe and wire cells are added or
/// removed.
/// </summary>
public class RangeTracker : SubManager<BoardManager>, ISaveLoadProvider {
    BoardManager            _board;
    List<Floor>             floors;

    public RangeTracker() {}

    public void Initialize(BoardManager manager) {
        _board = manager;

        floors = new List<Floor>(_board.grid.mapheight);
        _board.grid.ForEachFloor(y => {
            Floor floor = new Floor();
            floor.Initialize(y);
            floors.Add(floor);
        });
    }

    public void Release() {
        floors.ForEach(floor => floor.Release());
        floors.Clear();
        floors = null;
        _board = null;
    }

    /// <summary>
    /// Floors are stored from mapbottom upward, e.g. mapbottom -2 puts y=0 at index 2.
    /// </summary>
    int GetFloorIndex(int y) {
        return (y - _board.grid.mapbottom);
    }

    // Caller must not modify.
    public List<Floor> GetAllFloorsUnsafe() {
        return floors;
    }

    public Floor GetFloor(Range range) {
        return GetFloor(range.y);
    }

    /// <summary>
    /// Returns null for a y outside the board rather than throwing.
    /// </summary>
    public Floor GetFloor(int y) {
        int idx = GetFloorIndex(y);
        if (idx >= 0 && idx < floors.Count) {
            return floors[idx];
        }
        return null;
    }

    public Range FindRangeThatContains(RangeType type, GridPos pos) {
        Floor floor = GetFloor(pos.y);
        if (floor != null) {
            return floor.FindRangeThatContains(type, pos);
        }
        return null;
    }

    /// <summary>
    /// Only returns ranges that are infraactive; inactive ranges count as absent.
    /// </summary>
    public Range FindConnectedRangeThatContains(RangeType type, GridPos pos) {
        Range range = FindRangeThatContains(type, pos);
        if (range != null && range.infraactive) {
            return range;
        }
        return null;
    }

    public RangeConnector FindConnectorOrNull(RangeType type, GridPos from, GridPos to) {
        Range range = this.FindRangeThatContains(type, from);
        return range != null ? range.FindConnection(from, to) : null;
    }

    // We are going to build a pipe/wire at pos.
    // Make sure there is a range that contains it and adjusts neighbors accordingly.
    public void EnsureInARange(RangeType type, GridPos pos) {
        Floor floor = GetFloor(pos.y);
        if (floor == null) {
            return;
        }

        Range alreadyhas = floor.FindRangeThatContains(type, pos);
        if (alreadyhas != null) {
            return;
        }

        Range neighborL = FindRangeThatContains(type, pos.Add(-1, 0));
        Range neighborR = FindRangeThatContains(type, pos.Add( 1, 0));

        if (neighborL != null && neighborR != null) {
            // Edge case: We found left and right neighbors.  We can merge them together.
            floor.MergeRanges(neighborL, neighborR);
        } else if (neighborL != null) {
            neighborL.Extend(pos);
        } else if (neighborR != null) {
            neighborR.Extend(pos);
        } else {
            // No left or right range.  We need to make a new range.
            floor.AddRange(type, pos.y, pos.x, pos.x);
        }
    }

    /// <summary>
    /// Removing an end cell shrinks the range, removing a middle cell splits it, and removing the
    /// only cell deletes the range.
    /// </summary>
    public void RemoveFromARange(RangeType type, GridPos pos) {
        Floor floor = GetFloor(pos.y);
        if (floor == null) {
            return;
        }

        Range contains = floor.FindRangeThatContains(type, pos);
        if (contains == null) {
            return;
        }

        bool atleft   = (pos.x == contains.left);
        bool atright  = (pos.x == contains.right);

        if (atleft && atright) {
            floor.RemoveRange(contains);
        } else if (atleft || atright) {
            contains.Shrink(pos);
        } else {
            floor.SplitRangeAt(contains, pos);
        }
    }

    #region Serialization
    public Hashtable Save() {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("floors",     SerializeFloorsRanges());
        return hashtable;

    }

    /// <summary>
    /// Two passes are needed: connections look up ranges on other floors, which must all exist
    /// first.
    /// </summary>
    public void Load(Hashtable data) {
        ArrayList floors = data["floors"] as ArrayList;
        if (floors != null) {
            for (int n = 0, end = floors.Count; n < end; ++n) {
                this.DeserializeRanges(floors[n] as Hashtable);
            }

            // Now create connections.
            for (int n = 0, end = floors.Count; n < end; ++n) {
                this.DeserializeConnections(floors[n] as Hashtable);
            }
        }
    }

    ArrayList SerializeFloorsRanges() {
        IEnumerable<Hashtable>      list = floors.Select(floor => floor.SerializeFloorRangesOrNull()).Where(floor => floor != null);
        return new ArrayList(list.ToList());
    }

    /// <summary>
    /// A saved y outside the current board gives a null floor and throws here.
    /// </summary>
    void DeserializeRanges(Hashtable floordata) {
        int y = Convert.ToInt32(floordata["y"]);
        Floor floor = this.GetFloor(y);

        ArrayList ranges = floordata["ranges"] as ArrayList;
        floor.DeserializeRanges(ranges);
    }

    void DeserializeConnections(Hashtable floordata) {
        int y = Convert.ToInt32(floordata["y"]);
        Floor floor = this.GetFloor(y);

        ArrayList ranges = floordata["ranges"] as ArrayList;
        floor.DeserializeConnections(this, ranges);
    }
    #endregion
}
}
