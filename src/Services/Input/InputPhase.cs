/*
 * Tracks a pointer from hovering through the start, movement and end of a touch. None is 0.
 */
namespace Game.Services.Input
{
    public enum InputPhase
    {
        None,
        HoverMoved,
        TouchBegan,
        TouchMoved,
        TouchEnded
    }
}
