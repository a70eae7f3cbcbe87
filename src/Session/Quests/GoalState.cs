/*
 * Progress of a goal: its current count and whether it is completed.
 */
namespace Game.Session.Quests
{
	public struct GoalState
	{
		public int current;
		public bool completed;
	}
}
