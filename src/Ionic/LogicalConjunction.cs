/*
 * Logical link between conditions: none, and, or, exclusive or.
 */
namespace Ionic
{
	internal enum LogicalConjunction
	{
		NONE,
		AND,
		OR,
		XOR
	}
}
