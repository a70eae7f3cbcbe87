/*
 * Xorshift128 generator. The four state words are public fields, so a saved generator continues
 * its sequence after a load.
 */
namespace MideTra.Math
{
	public class Xorshift : IRandom
	{
		public uint x, y, z, w;

		public Xorshift()
		{
			Init(0);
		}

		/// <summary>
		/// Spreads the seed over the four words with a splitmix step, so nearby seeds give unrelated
		/// streams; the state is never all zero.
		/// </summary>
		public void Init(uint seed)
		{
			uint s = seed;
			x = Mix(ref s);
			y = Mix(ref s);
			z = Mix(ref s);
			w = Mix(ref s);
			if ((x | y | z | w) == 0)
			{
				w = 88675123;
			}
		}

		public uint Generate()
		{
			uint t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			w = w ^ (w >> 19) ^ t ^ (t >> 8);
			return w;
		}

		/// <summary>
		/// Uses the top 24 bits, so the result lies in [0,1).
		/// </summary>
		public float GenerateFloat()
		{
			return (Generate() >> 8) * (1.0f / 16777216.0f);
		}

		public float Generate(RandomRangeF range)
		{
			return RandomExtensions.Generate(this, range);
		}

		private static uint Mix(ref uint s)
		{
			s += 0x9E3779B9;
			uint r = s;
			r = (r ^ (r >> 16)) * 0x85EBCA6B;
			r = (r ^ (r >> 13)) * 0xC2B2AE35;
			return r ^ (r >> 16);
		}
	}
}
