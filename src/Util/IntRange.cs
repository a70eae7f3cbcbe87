/*
 * Integer interval given by from and to bounds.
 */
namespace Game.Util
{
	public struct IntRange
	{
		public int from;
		public int to;
	}
}
