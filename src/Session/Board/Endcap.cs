/*
 * Names the end-cap shapes for floors, grouped by tens. Both is 3, which equals Left 1 combined
 * with Right 2 as bits.
 */
using UnityEngine;

namespace Game.Session.Board
{
    public enum Endcap
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = 3,
        LeftRight = Both,
        TopLeft = 10,
        TopRight = 11,
        TopMiddle = 12,
        TopBoth = 13,
        LTopLeft = 20,
        LTopRight = 21,
        LTopBoth = 22,
        BasementPylon = 30,
        BottomTopLeftRight = 40,
        BottomRightTopLeft = 41,
        BottomLeftTopRight = 42,
        BottomTopBoth = 43
    }
}
