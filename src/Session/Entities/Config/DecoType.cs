namespace Game.Session.Entities.Config
{
    /// <summary>
    /// Names decoration placements, with FloorOnly at 10, LobbyFloorOnly at 11, HangingSmall at 20
    /// and HangingBig at 21.
    /// </summary>
    public enum DecoType
    {
        None,
        FloorOnly = 10,
        LobbyFloorOnly,
        HangingSmall = 20,
        HangingBig,
    }
}
