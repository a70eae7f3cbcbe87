using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Game.Session.Board {

/// <summary>
/// One floor row of the board, holding every utility range laid at height y, with one list per
/// range type indexed by the type's integer value.
/// </summary>
public class Floor {
    public int                      y;
    public List<List<Range> >       rangelists;

    public Floor() {}

    public void Initialize(int y) {
        this.y = y;
        rangelists = new List<List<Range> >();

        // Seven lists, so any RangeType cast to int must fall in 0..6 or GetRanges throws.
        foreach (var _ in Enumerable.Range(0, 7)) {
            rangelists.Add(new List<Range>());
        }
    }

    /// <summary>
    /// Leaves rangelists null, so the floor cannot be used again until Initialize runs.
    /// </summary>
    public void Release() {
        foreach (var list in rangelists) {
            list.Clear();
        }
        rangelists.Clear();
        y = 0;
        rangelists = null;
    }

    public Range AddRange(RangeType type, int y, int left, int right) {
        Range range = new Range(type, y, left, right);
        GetRanges(type).Add(range);
        return range;
    }

    public bool RemoveRange(Range range) {
        return GetRanges(range.type).Remove(range);
    }

    /// <summary>
    /// Hands out the live list; callers that add or remove from it bypass the node bookkeeping in
    /// this class.
    /// </summary>
    public List<Range> GetRangesUnsafe(RangeType type) {
        return GetRanges(type);
    }

    List<Range> GetRanges(RangeType type) {
        return rangelists[(int)type];
    }

    public Range FindRangeThatContains(RangeType type, GridPos pos) {
        List<Range> ranges = GetRanges(type);
        for (int n = 0, end = ranges.Count; n < end; ++n) {
            if (ranges[n].IsInsideRange(pos)) {
                return ranges[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Replaces a and b with one range spanning both, e.g. [2,4] and [6,9] become [2,9], leaving
    /// the gap cell to be covered by the new span. a and b must share a type and this floor.
    /// </summary>
    public void MergeRanges(Range a, Range b) {
        RangeType type = a.type;
        int newleft  = Math.Min(a.left,  b.left);
        int newright = Math.Max(a.right, b.right);

        // Make a new combined node list.
        List<RangeNode> nodes = new List<RangeNode>(a.nodes.Count + b.nodes.Count);
        nodes.AddRange(a.nodes);
        nodes.AddRange(b.nodes);

        // Remove the old ranges.
        List<Range> ranges = GetRanges(type);
        // Both old ranges leave the list before the new one is added, so FindRangeThatContains
        // never sees overlapping ranges of one type.
        ranges.Remove(a);
        ranges.Remove(b);

        // Add the new range.
        Range range = AddRange(type, y, newleft, newright);

        // Convert all nodes over to the new range.
        int aremaining = MoveNodes(a, range);
        int bremaining = MoveNodes(b, range);
    }

    /// <summary>
    /// Cuts out the cell at pos, e.g. [2,9] split at x=5 gives [2,4] and [6,9]. A node sitting
    /// exactly at pos fits neither half and stays with the removed range.
    /// </summary>
    public void SplitRangeAt(Range range, GridPos pos) {
        RangeType type = range.type;
        int left1  = range.left;
        int right1 = pos.x - 1;

        int left2  = pos.x + 1;
        int right2 = range.right;

        // Remove the old range.
        List<Range> ranges = GetRanges(type);
        ranges.Remove(range);

        // Add the new ranges.
        Range range1 = AddRange(type, pos.y, left1, right1);
        Range range2 = AddRange(type, pos.y, left2, right2);

        // Move all nodes to the ranges that contain their position.
        int remaining1 = MoveNodes(range, range1);
        int remaining2 = MoveNodes(range, range2);
    }

    /// <summary>
    /// Moves each node of src whose position lies inside dest, repointing node.range. Returns how
    /// many stay behind in src.
    /// </summary>
    int MoveNodes(Range src, Range dest) {
        // Move all nodes to the range that contains their position.
        List<RangeNode> nodes = src.nodes;
        int remaining = nodes.Count;
        // Walks backwards so RemoveAt does not shift nodes that are still to be visited.
        for (int n = remaining-1; n >= 0; --n) {
            RangeNode node = nodes[n];
            if (dest.IsInsideRange(node.pos)) {
                src.nodes.RemoveAt(n);
                dest.nodes.Add(node);

                node.range = dest;
                --remaining;
            }
        }
        return remaining;
    }

    /// <summary>
    /// Works on a copy in tmp_conns because RemoveConnection changes node.connectors during the
    /// loop.
    /// </summary>
    public void RemoveNodeAndAllItsConnections(RangeNode node) {
        tmp_conns.AddRange(node.connectors);
        foreach (RangeConnector conn in tmp_conns) {
            Range upperRange = conn.upper.range;

            // Remove the connector
            node.range.RemoveConnection(conn);

            // This range may be empty and useless now.
            if (upperRange.width == 1 && upperRange.nodes.Count == 0) {
                GridCell upperCell = Game.ctx.board.grid.FindGridCellOrNull(new GridPos(upperRange.left, upperRange.y));
                if (upperCell != null) {
                    if (!upperCell.hasFloor) {
                        // This range is basically half a place for a closet-pass.
                        // You won't be able to get utilities here.
                        RemoveRange(upperRange);
                    }
                }
            }
        }
        // The buffer is static and shared, so it must be empty again before the next call.
        tmp_conns.Clear();
    }
    #pragma warning disable 0414
    static List<RangeConnector>     tmp_conns = new List<RangeConnector>();
    #pragma warning restore 0414

    #region Serialization
    // This serializes all the ranges and nodes in the according floor.
    internal Hashtable SerializeFloorRangesOrNull() {
        ArrayList ranges = SerializeRanges();
        if (ranges.Count > 0) {
            // A more simple Dictionary type format than just array.
            Hashtable ranged = new Hashtable();
            ranged.Add("y",      y);
            ranged.Add("ranges", ranges);
            return ranged;
        } else {
            // We may be in  a newly started game, which we don't care about.
            return null;
        }
    }

    ArrayList SerializeRanges() {
        ArrayList list = new ArrayList();
        for (int n = 0, end = rangelists.Count; n < end; ++n) {
            var rlist = rangelists[n];
            // Ranges of every type go into one flat list, and each entry carries its type under
            // "t".
            List<Hashtable> range_tmp_list = rlist.Select(range => range.SerializeRange()).ToList();
            if (range_tmp_list.Count > 0) {
                list.AddRange(range_tmp_list);
            }
        }
        return list;
    }

    /// <summary>
    /// Ranges only; connections are rebuilt in a second pass once every floor has its ranges.
    /// </summary>
    internal void DeserializeRanges(ArrayList ranges) {
        for (int n = 0, end = ranges.Count; n < end; ++n) {
            Hashtable di = ranges[n] as Hashtable;
            RangeType type =(RangeType)Convert.ToInt32(di["t"]);
            int       left = Convert.ToInt32(           di["l"]);
            int      right = Convert.ToInt32(           di["r"]);

            this.AddRange(type, this.y, left, right);
        }
    }

    internal void DeserializeConnections(RangeTracker tr, ArrayList ranges) {
        for (int n = 0, end = ranges.Count; n < end; ++n) {
            Hashtable hashtable = ranges[n] as Hashtable;

            ArrayList conns = hashtable["conns"] as ArrayList;
            if (conns != null) {
                RangeType type = (RangeType)Convert.ToInt32(hashtable["t"]);

                for (int i = 0, icnt = conns.Count; i < icnt; ++i) {
                    DeserializeConnection(tr, type, conns[i] as Hashtable);
                }
            }
        }
    }

    /// <summary>
    /// The other end may be on another floor, so it is looked up through the tracker. If either
    /// range is missing, the connection is dropped.
    /// </summary>
    void DeserializeConnection(RangeTracker tr, RangeType type, Hashtable conn) {
        int eid  = Convert.ToInt32(conn["eid"]);
        int myx  = Convert.ToInt32(conn["myx"]);
        int otherx = Convert.ToInt32(conn["ox"]);
        int othery = Convert.ToInt32(conn["oy"]);

        GridPos mypos     = new GridPos(myx, this.y);
        GridPos otherpos  = new GridPos(otherx, othery);

        var myRange    = FindRangeThatContains(type, mypos);
        var otherRange = tr.    FindRangeThatContains(type, otherpos);
        if (myRange != null && otherRange != null) {
            myRange.MakeConnection(mypos, otherRange, otherpos, eid);
        }
    }
    #endregion
}
}
