/*
 * Stand-in generator whose output is a pure function of the seed: Generate returns the seed and
 * never advances, so a text variant picked with it is the same every time for the same seed.
 */
namespace MideTra.Math
{
	public class NonRandomMock : IRandom
	{
		private uint _seed;

		public void Init(uint seed)
		{
			_seed = seed;
		}

		public uint Generate()
		{
			return _seed;
		}

		/// <summary>
		/// The low 24 bits of the seed scaled into [0,1).
		/// </summary>
		public float GenerateFloat()
		{
			return (_seed & 0xFFFFFF) * (1.0f / 16777216.0f);
		}
	}
}
