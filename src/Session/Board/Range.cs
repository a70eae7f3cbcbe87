using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Game.Session.Board;
using Game.Session.Entities;
using MideTra.Utils;

namespace Game.Session.Board {
	[DebuggerDisplay("Range: {ToString()}")]
	public class Range {
		public List<RangeNode> nodes = new List<RangeNode>();
		public RangeType type;
		public int y;
		public int left;
		public int right;
		public bool infraactive;
		/// <summary>
		/// Inclusive bounds: left 3, right 5 gives a width of 3.
		/// </summary>
		public int width { get { return (this.right - this.left) + 1; } }

		public Range(RangeType type, int y, int left, int right) {
			this.type = type;
			this.y = y;
			this.left = left;
			this.right = right;
		}

		public bool IsInsideRange(GridPos pos) {
			return pos.y == this.y && pos.x >= this.left && pos.x <= this.right;
		}

		public bool IsEndpoint(GridPos pos) {
			return pos.y == this.y && (pos.x == this.left || pos.x == this.right);
		}

		/// <summary>
		/// Grows by exactly one cell at either end; any other position only logs an error.
		/// </summary>
		public void Extend(GridPos pos) {
			if (pos.x == this.right + 1) {
				this.right += 1;
			} else if (pos.x == this.left - 1) {
				this.left -= 1;
			} else {
				Logger.Error("Cannot add position " + pos + " to range " + ToString());
			}
		}

		/// <summary>
		/// Shrinks from an end only; an inner cell cannot be removed this way.
		/// </summary>
		public void Shrink(GridPos pos) {
			if (pos.x == this.right) {
				this.right -= 1;
			} else if (pos.x == this.left) {
				this.left += 1;
			} else {
				Logger.Error("Cannot remove position " + pos + " from range " + ToString());
			}
		}

		public RangeConnector FindConnection(GridPos pos, Range other) {
			RangeNode me = FindNodeAt(pos);
			if (me == null) { return null; }

			for (int i = 0, ct = me.connectors.Count; i < ct; i++) {
				RangeConnector conn = me.connectors[i];
				RangeNode candidate = conn.GetOtherEndpointOrNull(me);
				if (candidate != null && candidate.range == other) { return conn; }
			}
			return null;
		}

		/// <summary>
		/// Matches the exact target cell and requires the other end to be in a range of this
		/// range's type.
		/// </summary>
		public RangeConnector FindConnection(GridPos pos, GridPos target) {
			RangeNode me = FindNodeAt(pos);
			if (me == null) { return null; }

			for (int i = 0, ct = me.connectors.Count; i < ct; i++) {
				RangeConnector conn = me.connectors[i];
				RangeNode candidate = conn.GetOtherEndpointOrNull(me);
				if (candidate != null && candidate.range != null && candidate.range.type == this.type && candidate.pos.Equals(target)) { return conn; }
			}
			return null;
		}

		public RangeConnector MakeConnection(GridPos mypos, Range other, GridPos otherpos, int eid) {
			RangeConnector existing = FindConnection(mypos, other);
			// There is at most one connector per node and other range; repeat calls return the one
			// that exists.
			if (existing != null) { return existing; }

			RangeNode mynode = FindOrAddNode(mypos);
			RangeNode onode = other.FindOrAddNode(otherpos);

			RangeConnector conn = new RangeConnector(mynode, onode, eid);
			mynode.connectors.Add(conn);
			onode.connectors.Add(conn);
			return conn;
		}

		public void RemoveConnection(RangeConnector conn) {
			// The link is dropped from both ends, and each end node that has no links left is
			// removed from its range.
			conn.upper.connectors.Remove(conn);
			conn.upper.range.MaybeRemoveEmptyNode(conn.upper);
			conn.upper = null;

			conn.lower.connectors.Remove(conn);
			conn.lower.range.MaybeRemoveEmptyNode(conn.lower);
			conn.lower = null;
		}

		private RangeNode FindOrAddNode(GridPos pos) {
			RangeNode node = FindNodeAt(pos);
			if (node != null) { return node; }

			node = new RangeNode(pos, this);
			this.nodes.Add(node);
			return node;
		}

		private void MaybeRemoveEmptyNode(RangeNode node) {
			if (node.connectors.Count == 0) {
				node.range = null;
				node.ResetNav();
				this.nodes.Remove(node);
				// plain removal, because we know the node does not point at us anymore
			}
		}

		public RangeNode FindNodeAt(GridPos pos) {
			for (int i = 0, ct = this.nodes.Count; i < ct; i++) {
				if (this.nodes[i].pos.Equals(pos)) { return this.nodes[i]; }
			}
			return null;
		}

		public override string ToString() {
			return type + " [" + left + ".." + right + ", " + y + "]";
		}

		internal System.Collections.Hashtable SerializeRange() {
			Hashtable table = new Hashtable();
			table.Add("t" , (int)this.type);
			table.Add("l" , this.left);
			table.Add("r" , this.right);
			ArrayList conns = SerializeConns();
			if (conns.Count > 0) { table.Add("conns", conns); }
			return table;
		}

		private ArrayList SerializeConns() {
			ArrayList conns = new ArrayList();
			for (int i = 0, cti = this.nodes.Count; i < cti; i++) {
				RangeNode node = this.nodes[i];
				for (int j = 0, ctj = node.connectors.Count; j < ctj; j++) {
					RangeConnector conn = node.connectors[j];
					// Each connector is written once, from its upper end; the upper y is the
					// range's own y.
					if (node == conn.upper) {
						Hashtable table = new Hashtable();
						table.Add("myx" , conn.upper.pos.x);
						table.Add("ox" , conn.lower.pos.x);
						table.Add("oy" , conn.lower.pos.y);
						table.Add("eid" , conn.eid);
						conns.Add(table);
					}
				}
			}
			return conns;
		}
	}
}
