namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Names the visual effects a unit can show, with None at 0.
    /// </summary>
    public enum VfxType
    {
        None,
        BrokenSmoke,
        BuildFx,
        Sparks
    }
}
