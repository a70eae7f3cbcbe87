using System.Collections.Generic;

namespace Game.Session.Board {
	public class RangeTypeComparer : IEqualityComparer<RangeType> {
		public bool Equals(RangeType lhs, RangeType rhs) { return lhs == rhs; }
		public int GetHashCode(RangeType layer) { return (int)layer; }
	}
}
