using Game.Util;
using Game.Systems.Requirements;
using Game.Systems.Values;
using System.Collections.Generic;

namespace Game.Services.Settings
{
	/// <summary>
	/// Tuning for the buzz currency options: cost curve, length in days and the option lists
	/// offered.
	/// </summary>
	public class GoldenAgeSettings
	{
		public GameStateModifierConfig firstcost;
		public GameStateModifierConfig costmultiplier;
		public GameStateModifierConfig lengthindays;

		public List<GoldenAgeOptionList> options;

		/// <summary>
		/// Linear search across all lists; returns the first option with that id, or null when none
		/// matches. Throws if options or an inner list is null.
		/// </summary>
		public GoldenAgeOption FindOptionById(string optid)
		{
			for (int i = 0, n = options.Count; i < n; ++i)
			{
				var list = options[i];
				for (int card = 0, num = list.list.Count; card < num; ++card)
				{
					if (list.list[card].id == optid)
					{
						return list.list[card];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same search as FindOptionById, but returns the list holding the option.
		/// </summary>
		public GoldenAgeOptionList FindOptionListByOptionId(string optid)
		{
			for (int i = 0, n = options.Count; i < n; ++i)
			{
				var list = options[i];
				for (int card = 0, num = list.list.Count; card < num; ++card)
				{
					if (list.list[card].id == optid)
					{
						return list;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Costs of 500 and above snap to steps of 10, lower ones to steps of 5, via SnapTo, unlike
		/// the favors version, which uses SnapUp.
		/// </summary>
		public int RoundCost(float cost)
		{
			int snapTo = cost >= 500f ? 10 : 5;
			return (int)MathUtil.SnapTo(cost, snapTo);
		}
	}

	/// <summary>
	/// A group of options shown together; visreqs decides whether the group is visible.
	/// </summary>
	public class GoldenAgeOptionList
	{
		public string locname;
		public int imageindex;
		public List<GoldenAgeOption> list;
		public GameStateRequirements visreqs = new GameStateRequirements();
	}

	public class GoldenAgeOption
	{
		public string id;
		public string locname;
		public string locdesc;
		public GameStateRequirements reqs;
		public GameStateModifierConfig costmultiplier;
	}
}
