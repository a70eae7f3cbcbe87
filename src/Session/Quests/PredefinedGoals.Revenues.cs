/*
 * Tracks a goal against the sum of yesterday's revenues. It counts again whenever the player's
 * history changes, and once at once when the goal is added.
 */
namespace Game.Session.Quests
{
	public class GoalHaveRevenues : BaseGoal
	{
		public GoalHaveRevenues()
		{
		}
		public override void OnAdded()
		{
			Game.ctx.sim.player.OnHistoryChange.Add(this.OnHistoryChange);
			this.Recount(true);
		}
		public override void OnRemoved()
		{
			Game.ctx.sim.player.OnHistoryChange.Remove(this.OnHistoryChange);
		}
		private void OnHistoryChange()
		{
			this.Recount(false);
		}

		private void Recount(bool startup)
		{
			// Any fractional part is cut off by the int cast, so 149.9 counts as 149.
			int count = (int)Game.ctx.sim.player.history.yesterday.SumRevs();
			this.RegisterProgress(count, startup);
		}
	}
}
