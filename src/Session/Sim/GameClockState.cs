/*
 * Snapshot of the game clock as elapsed seconds.
 */
namespace Game.Session.Sim
{
	public struct GameClockState
	{
		public float seconds;
	}
}
