/*
 * Result of a cut in the Prolog engine: force failure or continue.
 */
namespace Prolog
{
	internal enum CutState
	{
		ForceFail,
		Continue,
	}
}
