/*
 * Places and removes tall lobbies, two or three cells high, on the board grid and keeps the
 * furniture beside them in step. Each lobby cell that is written or cleared updates its floor
 * type, wallpaper and Nav range, then re-checks both horizontal neighbours. A run of lobby-aware
 * units is rebuilt from its lobbyreplacements list when a lobby also lies beyond the run. LTBezier
 * samples a cubic curve so that points can be taken evenly by distance.
 */
using Game.Session;                      using Game.Session.Board;
using Game.Session.Entities;             using Game.Session.Entities.Components;
using Game.Session.Entities.Config;      using Game.Systems.Events;
using Logs         = Logger;
using DVector3     = UnityEngine.Vector3;

namespace Game.Util
{
    public static class LobbyUtil
    {
        /// <summary>
        /// Each of the lobbyheight cells upward from root must exist and must be either the
        /// matching part of an existing lobby or an empty normal floor that FloorBuilt accepts.
        /// </summary>
        public static bool CanSetLobby(GridPos root, WallpaperConfig wallpaper)
        {
            if (root.y < 0)
                return false;
            for (var i = 0; i < wallpaper.lobbyheight; i++)
            {
                var cell = ctx.board.grid.FindGridCellOrNull(root.Add(0, i));
                if (cell == null)
                    return false;
                if (cell.hasLobby)
                {
                    if (!LobbyCellAligned(cell, i, wallpaper.lobbyheight))
                        return false;
                }
                else if (!cell.hasFloorNormal || cell.hasUnit || !GridCell.FloorBuilt(cell.wallId))
                    return false;
                
            }
            return true;
        }


        /// <summary>
        /// For height 2, offset 1 must be the top; for height 3, offset 1 must be the middle and
        /// offset 2 the top; larger offsets are logged and fail.
        /// </summary>
        private static bool LobbyCellAligned(GridCell cell, int diff, int height)
        {
            switch (diff)
            {
                case 0:  return cell.floorType == FloorType.TallLobbyBottom;
                case 1:  return height == 2 ? cell.floorType == FloorType.TallLobbyTop : cell.floorType == FloorType.TallLobbyMiddle;
                case 2:  return cell.floorType == FloorType.TallLobbyTop;
                default: Logs.Warning("Unclear height difference."); return false;
            }
        }

        public static void WriteLobbyCell(GridCell cell, FloorType ft, WallpaperConfig wallpaper)
        {
            var oldType = cell.floorType;
            cell.OverwriteFloor(ft);
            ctx.board.grid.SetWallpaper(cell.pos, wallpaper);
            // Only the bottom cell stays walkable; upper cells leave the Nav range.
            if (ft != FloorType.TallLobbyBottom)
                ctx.board.ranges.RemoveFromARange(RangeType.Nav, cell.pos);
            if (ft != oldType)
            {
                MaybeUpdateNeighbors(cell, -1);
                MaybeUpdateNeighbors(cell,  1);
            }
        }

        /// <summary>
        /// Finds the run of lobby-aware units that starts dx away and rebuilds it only when the
        /// cell beyond the run is a lobby, using that lobby's floor type unless overwrite is given.
        /// </summary>
        public static void MaybeUpdateNeighbors(GridCell cell, int dx, bool deleting = false, FloorType overwrite = FloorType.Default)
        {
            var neigh = ctx.board.grid.FindGridCellOrNull(cell.pos.Add(dx, 0));
            
            if (neigh == null)
                return;
                
            var containsLobbyUnit = false;
            var end               = FindEnd(neigh, dx);

            // When end equals the neighbour, the run is a single unit or there is no run at all,
            // and no run stops here.
            if (end.pos == neigh.pos)
                if (CellContainsLobbyUnit(end))
                    containsLobbyUnit = true;
                else
                    return;

            var other = ctx.board.grid.FindGridCellOrNull(end.pos.Add(dx, 0));
            if (other == null || !other.hasLobby)
                return;

            if (overwrite == FloorType.Default)
                overwrite = other.floorType;

            if (containsLobbyUnit)
                OverwriteEntity(end, overwrite);
            else
                OverwriteEntities(cell, end, overwrite, dx);
        }

        /// <summary>
        /// Returns the last consecutive cell in direction dx that holds a lobby-aware unit, or
        /// start itself when start holds none.
        /// </summary>
        public static GridCell FindEnd(GridCell start, int dx)
        {
            var end  = start;
            var next = start;
            while (CellContainsLobbyUnit(next))
            {
                end  = next;
                next = ctx.board.grid.FindGridCellOrNull(end.pos.Add(dx, 0));
            }
            return end;
        }


        /// <summary>
        /// Null cells and lobby cells never count, whatever their unit.
        /// </summary>
        private static bool CellContainsLobbyUnit(GridCell cell)
        {
            if (cell == null || cell.hasLobby)
                return false;
            var e = ctx.entityman.Find(cell.unitId);
            return e != null && e.config.placement.lobbyreplacements != null;
        }


        /// <summary>
        /// Steps from start (exclusive) to end (inclusive), replacing each unit once at its anchor
        /// cell; continue still reaches the end check, and dx 0 handles start alone, once.
        /// </summary>
        private static void OverwriteEntities(GridCell start, GridCell end, FloorType ft, int dx, bool deleting = false)
        {
            var z = start;
            do
            {
                z = ctx.board.grid.FindGridCell(z.pos.Add(dx, 0));
                if (!z.hasUnit)
                    continue;
                var e = ctx.entityman.Find(z.unitId);
                if (z.pos != e.data.placement.gridpos)
                    continue;
                // Bottom floors take replacement 0; other lobby parts take 1.
                var listind = ft == FloorType.TallLobbyBottom ? 0 : 1;
                var template = GetLobbyReplacement(e, listind);
                var newe     = ctx.entityman.FindTemplate(template);
                if (newe != null)
                    WriteEntity(z.pos, e, newe);
                else
                    Logs.Warning("Invalid overwrite template: " + template);
            } while (z.pos.x != end.pos.x);
        }

        public static void OverwriteEntity(GridCell cell, FloorType ft)
        {
            OverwriteEntities(cell, cell, ft, 0);
        }

        private static void WriteEntity(GridPos gridpos, Entity olde, EntityTemplate newtemplate)
        {
            // Keeps the old built state unless the new placement needs instant building.
            var built = olde.data.placement.isbuilt;
            ctx.board.DestroyEntity(olde, true, "floor-util-write");
            var newe  = ctx.board.CreateEntity(newtemplate, gridpos);
            newe.components.placement.StartBuilding(newe.components.placement.NeedsBuiltInstantly() ? true : built);
            ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, newe.id, gridpos);
        }

        private static string GetLobbyReplacement(Entity e, int ind)
        {
            var list = e.config.placement.lobbyreplacements;
            // A one-entry list serves both indexes: index 1 on a list of length 1 reads entry 0.
            ind           = MathUtil.Clamp(ind, 0, list.Length - 1);
            return list[ind];
        }



        /// <summary>
        /// A bottom on either side wins; otherwise left is used.
        /// </summary>
        public static FloorType ChooseFloortype(FloorType left, FloorType right)
        {
            if (left == FloorType.TallLobbyBottom || right == FloorType.TallLobbyBottom)
                return FloorType.TallLobbyBottom;
            return left;
        }

        /// <summary>
        /// Expects the bottom cell; clears top-down, including a third cell only above a middle.
        /// </summary>
        public static void UnwriteLobby(GridCell cell)
        {
            var up = cell.GetUpNeighbor();
            if (up.floorType == FloorType.TallLobbyMiddle)
                UnwriteLobbyCell(up.GetUpNeighbor());
            UnwriteLobbyCell(up);
            UnwriteLobbyCell(cell);
        }
        private static void UnwriteLobbyCell(GridCell cell)
        {
            var emptywp = FloorUtil.FindWallpaperConfig(WallpaperConfig.NO_WALLPAPER_ID);
            cell.OverwriteFloor(FloorType.Default);
            ctx.board.grid.SetWallpaper(cell.pos, emptywp);
            if (cell.floorType != FloorType.TallLobbyBottom)
                ctx.board.ranges.EnsureInARange(RangeType.Nav, cell.pos);
            MaybeUpdateNeighbors(cell, -1, true);
            MaybeUpdateNeighbors(cell,  1, true);
        }

        /// <summary>
        /// A middle sits one above the bottom; a top sits one or two above it, depending on what
        /// lies under it; non-lobby cells give null.
        /// </summary>
        public static GridCell FindLobbyBottom(GridCell start)
        {
            var mid = start.floorType;
            switch (mid)
            {
            case FloorType.TallLobbyBottom: return start;
            case FloorType.TallLobbyMiddle: return start.GetDownNeighbor();
            case FloorType.TallLobbyTop:
                var mid2 = start.GetDownNeighbor();
                return mid2.floorType == FloorType.TallLobbyBottom ? mid2 : mid2.GetDownNeighbor();
            default:                        return null;
            }
        }

        /// <summary>
        /// Expects the bottom cell; returns true when none of its lobby cells holds a unit.
        /// </summary>
        public static bool LobbyEmpty(GridCell start)
        {
            var mid = start.GetUpNeighbor();
            if (start.hasUnit || mid.hasUnit)
                return false;
            if (mid.floorType == FloorType.TallLobbyMiddle)
            {
                var top = mid.GetUpNeighbor();
                return !top.hasUnit;
            }
            return true;
        }

    }
}

public class LTBezier
{

    public float length;
    private DVector3 a;
    private DVector3 aa;
    private DVector3 bb;
    private DVector3 cc;
    private float len;
    private float[] arcLengths;

    public LTBezier(DVector3 a, DVector3 b, DVector3 c, DVector3 d, float precision)
    {

        // The curve is kept in power form aa·t³ + bb·t² + cc·t + a.
        this.a = a;

        // calculate coefficents
        this.aa = -a + 3.0f * (b - c) + d;
        this.bb = 3.0f * (a + c) - 6.0f * b;
        this.cc = 3.0f * (b - a);

        // precision is the parameter step: 0.05 gives len 20 and 21 entries, with arcLengths[i]
        // holding the polyline length up to t = i·precision.
        this.len = 1.0f / precision;
        this.arcLengths = new float[(int)this.len + 1];
        this.arcLengths[0] = 0;

        DVector3 ov = a;
        DVector3 v;
        float clen = 0.0f;
        for (int i = 1; i <= this.len; i++)
        {

            v = bezierPoint(i * precision);
            clen += (ov - v).magnitude;
            this.arcLengths[i] = clen;
            ov = v;

        }

        this.length = clen;
    }

    /// <summary>
    /// Turns the distance fraction u into a curve parameter: a binary search finds the last sample
    /// not past u·total, then interpolates within that segment. With table [0,1,3,6] and u 0.25,
    /// the target is 1.5, the index is 1 and t = (1 + 0.5/2)/3 ≈ 0.417.
    /// </summary>
    private float map(float u)
    {
        float targetLength = u * this.arcLengths[(int)this.len];
        int low = 0, high = (int)this.len;
        int index = 0;
        while (low < high)
        {
            index = low + (((high - low) / 2) | 0);
            if (this.arcLengths[index] < targetLength)
            {
                low = index + 1;
            }
            else
            {
                high = index;
            }
        }

        if (this.arcLengths[index] > targetLength)
        {
            index--;
        }

        if (index < 0)
        {
            index = 0;
        }

        return ((float)index + (targetLength - this.arcLengths[index]) / (this.arcLengths[index + 1] - this.arcLengths[index])) / this.len;
    }

    private DVector3 bezierPoint(float t)
    {
        return ((this.aa * t + this.bb) * t + this.cc) * t + this.a;
    }

    /// <summary>
    /// u 0.5 gives the point halfway along the sampled length.
    /// </summary>
    public DVector3 point(float t)
    {
        return this.bezierPoint(map(t));
    }

}
