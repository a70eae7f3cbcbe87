/*
 * Float range read from data. Generate(RandomRangeF) averages 'samples' uniform draws between
 * 'from' and 'to', so 1 is flat and larger counts bunch the values towards the middle. 'from'
 * may be greater than 'to'.
 */
namespace MideTra.Math
{
	public class RandomRangeF
	{
		public float from;
		public float to;
		public int samples = 1;

		public RandomRangeF()
		{
		}

		public RandomRangeF(float from, float to) : this(from, to, 1)
		{
		}

		public RandomRangeF(float from, float to, int samples)
		{
			this.from = from;
			this.to = to;
			this.samples = samples;
		}
	}
}
