using Game.Session.Board;

namespace Game.Session.Board {
public class LotBoundaries {
    public int      left;
    public int      right;
    public int      bottom;
    public int      top;
    public int      floorspacecap;

    public LotBoundaries() {}

    public int width  { get { return right-left; } }
    public int height { get { return top-bottom; } }

    /// <summary>
    /// Right and top are exclusive, matching width and height.
    /// </summary>
    public bool IsInsideBoundaries(GridPos pos) {
        return pos.x >= left && pos.x < right && pos.y >= bottom && pos.y < top;
    }
}
}
