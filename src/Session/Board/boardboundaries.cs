using Game.Session.Board;

namespace Game.Session.Board {
public class BoardBoundaries {
    public int      left;
    public int      right;
    public int      bottom;
    public int      top;

    public BoardBoundaries() {}

    /// <summary>
    /// Exclusive span, e.g. left 0 and right 10 give width 10.
    /// </summary>
    public int width  { get { return right-left; } }
    public int height { get { return top-bottom; } }
}
}
