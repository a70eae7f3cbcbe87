/*
 * Integer range read from data; Generate(RandomRange) draws from 'from' to 'to' inclusive.
 */
namespace MideTra.Math
{
	public class RandomRange
	{
		public int from;
		public int to;

		public RandomRange()
		{
		}

		public RandomRange(int from, int to)
		{
			this.from = from;
			this.to = to;
		}
	}
}
