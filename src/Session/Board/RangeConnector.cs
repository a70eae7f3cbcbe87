using System.Diagnostics;

namespace Game.Session.Board {
	[DebuggerDisplay("RangeConnector: {ToString()}")]
	public class RangeConnector {
		public RangeNode lower;
		public RangeNode upper;
		public int eid;
		public RangeConnector(RangeNode a, RangeNode b, int eid) {
			// Ends are stored by height; with equal y, b becomes upper and a becomes lower.
			this.upper = a.pos.y <= b.pos.y ? b : a;
			this.lower = a.pos.y > b.pos.y ? b : a;
			this.eid = eid;
		}
		public bool DoesConnect(RangeNode a, RangeNode b) {
			return a == this.lower && b == this.upper || a == this.upper && b == this.lower;
		}
		/// <summary>
		/// Returns null when the candidate is neither end.
		/// </summary>
		public RangeNode GetOtherEndpointOrNull(RangeNode candidate) {
			if (candidate == this.lower) { return this.upper; }
			if (candidate == this.upper) { return this.lower; }
			return null;
		}
		public override string ToString() {
			return "[" + lower.pos + " => " + upper.pos + "]";
		}
	}
}
