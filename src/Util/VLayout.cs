/*
 * Vertical alignment choice: top, center or bottom, numbered 0 to 2.
 */
namespace Game.Util
{
	public enum VLayout
	{
		TOP,
		CENTER,
		BOTTOM
	}
}
