using UnityEngine;

namespace Game.Session.Board
{
    /// <summary>
    /// Names the range kinds, navigation and the six utilities. TOTAL is 7, the count of real
    /// kinds.
    /// </summary>
    public enum RangeType
    {
        Nav,
        UtilWater,
        UtilGas,
        UtilPower,
        UtilPhone,
        UtilCable,
        UtilHVAC,
        TOTAL,
        Unknown
    }
}
