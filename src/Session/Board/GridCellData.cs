using UnityEngine;
using Game.Session.Assets;

namespace Game.Session.Board
{
    /// <summary>
    /// Describes one cell of the board grid. A default cell has no floor, floor type Default, cap
    /// None, and unit and wall IDs of 0.
    /// </summary>
    public struct GridCellData
    {
        public bool hasFloor;
        public FloorType floorType;
        public Endcap cap;
        public int unitId;
        public int wallId;
    }
}
