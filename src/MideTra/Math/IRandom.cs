/*
 * Seedable random source giving uint values and floats.
 */
namespace MideTra.Math
{
	public interface IRandom
	{
		void Init(uint seed);
		uint Generate();
		float GenerateFloat();
	}
}
