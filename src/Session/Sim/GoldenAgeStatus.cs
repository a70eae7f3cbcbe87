/*
 * Golden age state: none, available to start, or active.
 */
namespace Game.Session.Sim
{
	public enum GoldenAgeStatus
	{
		None,
		Available,
		Active
	}
}
