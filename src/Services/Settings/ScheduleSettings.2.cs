using Game.Session.Schedule.Questions;
using Game.Util;
using MideTra.Simulator.Buckets;
using System.Collections.Generic;
using System.Diagnostics;

namespace Game.Services.Settings
{
	/// <summary>
	/// A daily time span and the tasks for it; ToString throws if tasks is null.
	/// </summary>
	[DebuggerDisplay("ScheduleBlock: {ToString()}")]
	public struct ScheduleBlock
	{
		public float from;
		public float to;
		public List<string> tasks;

		public override string ToString()
		{
			return "[from " + from + " to " + to + " => " + string.Join(", ", tasks.ToArray()) + "]";
		}
	}

	[DebuggerDisplay("ScheduleOneshot: {ToString()}")]
	public struct ScheduleOneshot
	{
		public float at;
		public float prob;
		public List<string> tasks;

		public override string ToString()
		{
			return "[@ " + at + " p=" + prob + " => "+string.Join(", ", tasks.ToArray()) + "]";
		}
	}

	public class ScheduleDefinition
	{
		public string name;
		public List<ScheduleBlock> blocks;
		public List<ScheduleOneshot> oneshots;
		public List<ScheduleOneshot> lifetime;
		
		/// <summary>
		/// Returns the first block whose daily interval holds the time, so earlier blocks win where
		/// they overlap. Returns null when none match.
		/// </summary>
		public System.Nullable<ScheduleBlock> FindBlock(float time)
		{
			for (int i = 0, n = blocks.Count; i < n; ++i)
			{
				var block = blocks[i];
				if (MathUtil.InsideDailyInterval(time, block.from, block.to))
				{
					return block;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends to results without clearing it, so the return value also counts entries the
		/// caller added earlier.
		/// </summary>
		public bool FindAllOneshots(float from, float to, List<ScheduleOneshot> results)
		{
			for (int i = 0, n = oneshots.Count; i < n; ++i)
			{
				float time = oneshots[i].at;
				if (MathUtil.InsideDailyInterval(time, from, to))
				{
					results.Add(oneshots[i]);
				}
			}
			return results.Count > 0;
		}

		public static bool Matcher(string key, ScheduleDefinition def)
		{
			return key == def.name;
		}
	}
}
