/*
 * Anchor for a mouse-over: follow the pointer or a game object.
 */
namespace Game.UI.MouseOvers
{
	public enum MouseOverAnchor
	{
		Mouse,
		GameObject
	}
}
