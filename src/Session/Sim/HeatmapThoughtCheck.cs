using Game.Session.Board;
using Game.Session.Entities.Data;
using Game.Session.Entities;
using Game.AI.Actions;
using Game.Services;

namespace Game.Session.Sim
{
	// evaluate thoughts based on position relative to the heatmap
	public class HeatmapThoughtCheck
	{
		/// <summary>
		/// Comparisons of the heatmap value against goal, with the value on the left.
		/// </summary>
		public enum Type
		{
			Exactly,
			LessThan,
			MoreThan,
			AtLeast,
			AtMost,
		}
		
		public Type 			type;
		public float 			goal;
		/// <summary>
		/// Defaults to DISABLED; a missing heatmap logs an error and never gives the thought.
		/// </summary>
		public HeatmapType      map = HeatmapType.DISABLED;
		
		public PeepThought      thought;
		public float            valence;

		public HeatmapThoughtCheck()
		{
		}

		// see if the room is within range of the heatmap, and if so give the peep a thought
		public void Evaluate(Entity room, Entity peep)
		{
			bool isSatisfied = IsSatisfied(room);
			
			if (isSatisfied)
				ActionLogThought.AddThought(peep, thought, valence);
		}

		internal bool IsSatisfied(Entity e)
		{
			var pos = e.components.placement.GetGridPosition();
			var hmap = Game.ctx.board.heatmaps.GetHeatmap(map);
			if (hmap == null)
			{
				Logger.Error("Missing heatmap: " + map);
				return false;
			}
			
			// Takes the highest heatmap cell under the entity's footprint, using 0 as the value
			// where there is no data.
			var value = hmap.GetMaxValueUnderEntity(pos, e.config, 0f);
			return IsSatisfied(value);
		}
		
		protected bool IsSatisfied(float current)
		{
			switch (type)
			{
				// Exact float equality, so it only matches values that equal goal exactly.
				case Type.Exactly:  return current == goal;
				case Type.LessThan: return current < goal;
				case Type.MoreThan: return current > goal;
				case Type.AtLeast:  return current >= goal;
				case Type.AtMost:   return current <= goal;
				default:
					Logger.Error("Unknown comparison type: " + type);
					return false;
			}
		}
	}
}
