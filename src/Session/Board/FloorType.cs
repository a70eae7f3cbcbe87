/*
 * Names floor kinds. The first four are 0 to 3, and the tall-lobby parts use 30 to 32.
 */
using UnityEngine;

namespace Game.Session.Board
{
    public enum FloorType
    {
        Default,
        Skybridge,
        RooftopUnit,
        Reserved,
        TallLobbyBottom = 30,
        TallLobbyMiddle = 31,
        TallLobbyTop = 32,
        Unknown = -1,

    }
}
