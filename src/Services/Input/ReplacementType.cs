/*
 * Lists the replacement modes an input handler can report, with None as the default at 0.
 */
namespace Game.Services.Input
{
    public enum ReplacementType
    {
        None,
        Bulldoze,
        Floor,
        Elevator,
    }
}
