/*
 * Lists visibility constraints. TOTAL comes last and equals 3, the number of real constraints.
 */
using UnityEngine;
using Game.Session.Board;

namespace Game.Components
{
    public enum VisibilityConstraint
    {
        Navigation,
        FollowerSprite,
        GreenScreenMacheen,
        TOTAL
    }
}
