/*
 * Tracks a goal against the recurring revenues in the ledger for today or for yesterday. It counts
 * again after each daily revenue update, and once when the goal is added.
 */
namespace Game.Session.Quests
{
	public class GoalHaveRecurringRevenues : BaseGoal
	{
		/// <summary>
		/// When true the goal reads yesterday's ledger; otherwise it reads today's, which can still
		/// grow during the day.
		/// </summary>
		public bool yesterday;

		public GoalHaveRecurringRevenues()
		{
		}
		public override void OnAdded()
		{
			Game.ctx.sim.biz.AfterDailyRevUpdate.Add(this.OnDailyRevUpdate);
			this.Recount(true);
		}
		public override void OnRemoved()
		{
			Game.ctx.sim.biz.AfterDailyRevUpdate.Remove(this.OnDailyRevUpdate);
		}
		private void OnDailyRevUpdate()
		{
			this.Recount(false);
		}

		private void Recount(bool startup)
		{
			Sim.DailyLedger ledger = this.yesterday ? Game.ctx.sim.player.history.yesterday : Game.ctx.sim.player.history.today;
			int count = (int)ledger.SumRecurRevs();
			this.RegisterProgress(count, startup);
		}
	}
}
