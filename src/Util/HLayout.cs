/*
 * Horizontal alignment choice: left, center or right, numbered 0 to 2.
 */
namespace Game.Util
{
	public enum HLayout
	{
		LEFT,
		CENTER,
		RIGHT
	}
}
