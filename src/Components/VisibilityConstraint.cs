/*
 * Lists visibility constraints. TOTAL comes last and equals 3, the number of real constraints.
 */
using UnityEngine;
using Norvetro;
using Game.Presentation;
using Game.Session.Board;
using Game.Core;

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
