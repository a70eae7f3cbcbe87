/*
 * Keeps a quest goal's progress in step with how many peeps are on the board. Adding the goal
 * subscribes it to the board's peep-count change signal and counts once at once. Every later
 * change counts again, using the mode chosen in count. The result goes to RegisterProgress with
 * startup true only for that first count.
 */
namespace Game.Session.Quests
{
	public class GoalHavePeepCount : BaseGoal
	{
		public enum CountType { AllPeeps, AllLocals, AllVisitors, SpecificPeeps, AllHotelGuests }

		/// <summary>
		/// Chooses which peeppos counter Recount reads; type matters only when this is
		/// SpecificPeeps.
		/// </summary>
		public CountType count;
		public global::Game.Session.Entities.Components.PeepType type;

		public GoalHavePeepCount()
		{
		}
		public override void OnAdded()
		{
			Game.ctx.board.peeppos.OnPeepCountChange.Add(this.OnPeepCountChange);
			this.Recount(true);
		}
		public override void OnRemoved()
		{
			// Must remove the same delegate that OnAdded added, so the goal stops counting once it
			// leaves the tracker.
			Game.ctx.board.peeppos.OnPeepCountChange.Remove(this.OnPeepCountChange);
		}
		private void OnPeepCountChange(int newcount)
		{
			// The count passed in is ignored, because that total would be wrong for every mode but
			// AllPeeps; Recount asks peeppos again for the chosen mode.
			this.Recount(false);
		}

		private void Recount(bool startup)
		{
			int count = 0;
			switch (this.count)
			{
				case CountType.SpecificPeeps:
					count = Game.ctx.board.peeppos.GetCountByType(this.type);
					break;
				case CountType.AllLocals:
					count = Game.ctx.board.peeppos.GetCountLocals();
					break;
				case CountType.AllVisitors:
					count = Game.ctx.board.peeppos.GetCountNonLocals();
					break;
				case CountType.AllHotelGuests:
					count = Game.ctx.board.peeppos.GetCountHotelGuestsOnly();
					break;
				// Any enum value not listed above falls through to the total of all peeps.
				case CountType.AllPeeps:
				default:
					count = Game.ctx.board.peeppos.GetCountTotal();
					break;
			}
			this.RegisterProgress(count, startup);
		}
	}
}
