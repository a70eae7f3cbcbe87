using System.Collections.Generic;
using System.Diagnostics;

namespace Game.Session.Board
{
	[DebuggerDisplay("RangeNode: {ToString()}")]
	public class RangeNode {
		// Used by Nav
		public enum Status
		{
			Unvisited,
			InOpenSet,
			InClosedSet,
		}
		/// <summary>
		/// Search state for A*: f = g + h, with g the distance so far and h the estimate to the
		/// goal.
		/// </summary>
		public struct NavStatus
		{
			public Status status;
			public float f;
			public float g;
			public float h;
			public RangeNode previous;
		}

		public Range range;
		public GridPos pos;
		public List<RangeConnector> connectors;
		public NavStatus nav;

		public RangeNode(GridPos pos, Range range) {
			this.pos = pos;
			this.range = range;
			this.connectors = new List<RangeConnector>();
			ResetNav();
		}

		/// <summary>
		/// Infinite costs mark the node as not yet reached by the current search.
		/// </summary>
		public void ResetNav() {
			nav.f = float.PositiveInfinity;
			nav.g = float.PositiveInfinity;
			nav.h = float.PositiveInfinity;
			nav.status = Status.Unvisited;
			nav.previous = null;
		}

		public void SetNavFGHValues(float distanceSoFar, float distanceToGoal) {
			nav.g = distanceSoFar;
			nav.h = distanceToGoal;
			nav.f = distanceSoFar + distanceToGoal;
		}

		public override string ToString() {
			return "[" + pos + " in " + range + " with " + connectors.Count + " conns / [f=" + nav.f + ", g=" + nav.g + ", h=" + nav.h+ "]";
		}
	}
}
