/*
 * Build mode choices; Skybridge is set to 10, leaving 2 through 9 unassigned.
 */
namespace Game.Session.Input
{
	public enum BuildMode
	{
		Default,
		Extended,
		Skybridge = 10
	}
}
