/*
 * TinyMT32 generator (parameters mat1 0x8f7011ee, mat2 0xfc78ff1f, tmat 0x3793fdff): 127 bits of
 * state, cheap to reseed, used to hash ids into seeds.
 */
namespace MideTra.Math
{
	public class TinyMT : IRandom
	{
		private const uint MAT1 = 0x8f7011ee;
		private const uint MAT2 = 0xfc78ff1f;
		private const uint TMAT = 0x3793fdff;
		private const uint MASK = 0x7fffffff;

		private readonly uint[] _status = new uint[4];

		public TinyMT()
		{
			Init(0);
		}

		public void Init(uint seed)
		{
			_status[0] = seed;
			_status[1] = MAT1;
			_status[2] = MAT2;
			_status[3] = TMAT;
			for (uint i = 1; i < 8; i++)
			{
				uint prev = _status[(i - 1) & 3];
				_status[i & 3] ^= i + 1812433253u * (prev ^ (prev >> 30));
			}
			// A state of only zero bits (ignoring the top bit of word 0) would repeat forever.
			if ((_status[0] & MASK) == 0 && _status[1] == 0 && _status[2] == 0 && _status[3] == 0)
			{
				_status[0] = 'T';
				_status[1] = 'I';
				_status[2] = 'N';
				_status[3] = 'Y';
			}
			for (int i = 0; i < 8; i++)
			{
				NextState();
			}
		}

		public uint Generate()
		{
			NextState();
			return Temper();
		}

		/// <summary>
		/// Uses the top 24 bits, so the result lies in [0,1).
		/// </summary>
		public float GenerateFloat()
		{
			return (Generate() >> 8) * (1.0f / 16777216.0f);
		}

		private void NextState()
		{
			uint y = _status[3];
			uint x = (_status[0] & MASK) ^ _status[1] ^ _status[2];
			x ^= x << 1;
			y ^= (y >> 1) ^ x;
			_status[0] = _status[1];
			_status[1] = _status[2];
			_status[2] = x ^ (y << 10);
			_status[3] = y;
			if ((y & 1) != 0)
			{
				_status[1] ^= MAT1;
				_status[2] ^= MAT2;
			}
		}

		private uint Temper()
		{
			uint t0 = _status[3];
			uint t1 = _status[0] + (_status[2] >> 8);
			t0 ^= t1;
			if ((t1 & 1) != 0)
			{
				t0 ^= TMAT;
			}
			return t0;
		}
	}
}
