/*
 * Float interval given by from and to bounds.
 */
namespace Game.Util
{
	public struct FloatRange
	{
		public float from;
		public float to;
	}
}
