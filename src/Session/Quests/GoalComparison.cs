/*
 * Comparison a goal applies: AtLeast and AtMost inclusive, LessThan and MoreThan strict.
 */
namespace Game.Session.Quests
{
	public enum GoalComparison
	{
		AtLeast,
		AtMost,
		LessThan,
		MoreThan
	}
}
