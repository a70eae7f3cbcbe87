using Game.Systems.Values;
using Game.Util;

namespace Game.Services.Settings
{
	public class FavorsSettings
	{
		public GameStateModifierConfig firstcost;
		public GameStateModifierConfig costmultiplier;

		/// <summary>
		/// Same thresholds as the buzz rounding, but snaps up, so a cost never rounds down; below
		/// 500 it moves up to the next step of 5.
		/// </summary>
		public int RoundCost(float cost)
		{
			int snapTo = cost >= 500f ? 10 : 5;
			return (int)MathUtil.SnapUp(cost, snapTo);
		}
	}
}
