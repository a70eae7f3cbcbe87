using Game.Session.Board;

namespace Game.Session.Board {
/// <summary>
/// Footprint figures rebuilt by SpaceTracker. They start at zero, so minFloor and leftCap never
/// rise above 0 and maxFloor and rightCap never fall below 0.
/// </summary>
public class BuildingStats {
    public int      maxFloor;
    public int      minFloor;
    public int      leftCap;
    public int      rightCap;
    public int      floorTilesGround;
    public int      floorTiles;
    public int      plazaTiles;

    public BuildingStats() {}
}
}
