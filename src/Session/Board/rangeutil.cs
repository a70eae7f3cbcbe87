using Game.Session;
using Game.Session.Board;

namespace Game.Session.Board {
public static class RangeUtil {
    /// <summary>
    /// Outcome of trying to lay a utility across a whole contiguous run of floor.
    /// </summary>
    public struct FloorPaintingResult {
        public bool     success;
        public GridCell left;
        public GridCell right;
        public bool     connectorLeft;  // indicates whether the range at the left end is already a range
        public bool     connectorRight;
    }

    /// <summary>
    /// Fails when the start cell has no floor or already holds a range of this type. Otherwise it
    /// reports the outermost floor cells reachable each way that hold no active range.
    /// </summary>
    public static FloorPaintingResult CanPaintWholeFloor(RangeType type, GridPos start) {
        FloorPaintingResult fpr;
        fpr = default(FloorPaintingResult);

        GridCell          left, right;

        GridCell         startgc = Game.ctx.board.grid.FindGridCellOrNull(start);
        // Make sure the starting GridCell has a floor.
        // We'll use this to find its tile end edges.
        if (startgc == null || !startgc.hasFloor || Game.ctx.board.ranges.FindRangeThatContains(type, startgc.pos) != null) {
            fpr.success = false;
            return (fpr);
        }

        bool         foundConnector;

        FindEnd(type, startgc, -1, out left,  out foundConnector);
        fpr.connectorLeft  = foundConnector;

        FindEnd(type, startgc,  1, out right, out foundConnector);
        fpr.connectorRight = foundConnector;

        fpr.success = true;
        fpr.left    = left;
        fpr.right   = right;
        return (fpr);
    }

    /// <summary>
    /// Walks by dx while the cell has floor and no active range. end is the last such cell, and
    /// foundConnector is set if the cell just past it holds an active range.
    /// </summary>
    static void FindEnd(RangeType type, GridCell start, int dx, out GridCell end, out bool foundConnector) {
        end = start;
        foundConnector = false;

        GridCell     iter;
        for (iter = start; EmptyFloor(type, iter); ) {
            end   = iter;
            iter  = Game.ctx.board.grid.FindGridCellOrNull(end.pos.Add(dx, 0));

            if (iter != null && Game.ctx.board.ranges.FindConnectedRangeThatContains(type, iter.pos) != null) {
                foundConnector = true;
            }
        }
    }

    static bool EmptyFloor(RangeType type, GridCell gc) {
        return gc != null && gc.hasFloor && Game.ctx.board.ranges.FindConnectedRangeThatContains(type, gc.pos) == null;
    }

}
}
