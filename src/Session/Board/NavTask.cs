using System;
using System.Collections.Generic;
using Game.Session.Entities;
using MideTra.Utils;

namespace Game.Session.Board {
	/// <summary>
	/// One pooled path search from a source cell to a target cell. It runs A* over the nav range
	/// nodes: walking along a floor costs one per cell, a connector costs its horizontal distance
	/// plus its entity's vertical cost per floor. The result is handed to the callback, and its
	/// links go back to the pool when the task is reset.
	/// </summary>
	public class NavTask : IObjectPoolElement {
		public static readonly GridPos INVALID_POS = new GridPos(int.MinValue, int.MinValue);
		public const float DEFAULT_SPEED = 1f;

		private NavManager _nav;
		private GridPos _source = INVALID_POS;
		private GridPos _target = INVALID_POS;
		private int _agentid;
		private Action<NavResult> _callback;
		private NavResult _result = new NavResult(64);

		private List<SearchLink> _open = new List<SearchLink>();
		private List<RangeNode> _touched = new List<RangeNode>();
		private float _maxcost;
		private Entity _agent;

		public void Set(NavManager nav, GridPos source, GridPos target, int agentid, Action<NavResult> callback) {
			_nav = nav;
			_source = source;
			_target = target;
			_agentid = agentid;
			_callback = callback;
		}

		public void Reset() {
			if (_nav != null) {
				_result.Reset(_nav.linkpool);
			}
			_nav = null;
			_source = INVALID_POS;
			_target = INVALID_POS;
			_agentid = 0;
			_callback = null;
		}

		/// <summary>
		/// Searches at once and calls back with SUCCESS and the path, or FAILURE when either end
		/// is off the nav ranges or no connectors join them.
		/// </summary>
		public void Run() {
			_agent = Game.ctx.entityman.Find(_agentid);
			_maxcost = (_agent != null && _agent.config.navigation != null) ? _agent.config.navigation.maxpathcost : float.PositiveInfinity;

			SearchLink last = Search();
			_result.GeneratePath(last);

			foreach (RangeNode node in _touched) { node.ResetNav(); }
			_touched.Clear();
			_open.Clear();
			_agent = null;

			_callback(_result);
		}

		//----------------------------------------------------------------------
		// Search

		private SearchLink Search() {
			Range start = _nav.ranges.FindRangeThatContains(RangeType.Nav, _source);
			Range goal = _nav.ranges.FindRangeThatContains(RangeType.Nav, _target);
			if (start == null || goal == null) {
				return null;
			}

			// The best way found so far into the target: the link it walks on from, or null when
			// it is walked to straight from the source.
			float goalcost = float.PositiveInfinity;
			SearchLink goalfrom = null;
			if (start == goal) {
				goalcost = Math.Abs(_target.x - _source.x);
			}

			foreach (RangeNode node in start.nodes) {
				Relax(node, _source, Math.Abs(node.pos.x - _source.x), null, null);
			}

			while (_open.Count > 0) {
				SearchLink link = PopBest();
				RangeNode node = link.targetnode;
				if (node.nav.f >= goalcost) {
					break;
				}
				node.nav.status = RangeNode.Status.InClosedSet;

				foreach (RangeConnector conn in node.connectors) {
					RangeNode other = conn.GetOtherEndpointOrNull(node);
					if (other == null || other.range == null || !CanUse(conn)) {
						continue;
					}
					float cost = Math.Abs(other.pos.x - node.pos.x) + GetVerticalCost(conn) * Math.Abs(other.pos.y - node.pos.y);
					Relax(other, node.pos, node.nav.g + cost, conn, link);
				}

				// Walking on from a node that was itself walked to gains nothing, so only arrivals
				// through a connector walk along their floor.
				if (link.conn != null) {
					foreach (RangeNode other in node.range.nodes) {
						if (other != node) {
							Relax(other, node.pos, node.nav.g + Math.Abs(other.pos.x - node.pos.x), null, link);
						}
					}
					if (node.range == goal) {
						float cost = node.nav.g + Math.Abs(_target.x - node.pos.x);
						if (cost < goalcost) {
							goalcost = cost;
							goalfrom = link;
						}
					}
				}
			}

			if (float.IsPositiveInfinity(goalcost)) {
				return null;
			}
			return MakeLink(goalfrom != null ? goalfrom.target : _source, _target, null, null, goalfrom);
		}

		private void Relax(RangeNode node, GridPos from, float g, RangeConnector conn, SearchLink previous) {
			if (node.nav.status == RangeNode.Status.InClosedSet || g >= node.nav.g || g > _maxcost) {
				return;
			}
			if (node.nav.status == RangeNode.Status.InOpenSet) {
				_open.RemoveAll(l => l.targetnode == node);
			} else {
				_touched.Add(node);
			}
			node.SetNavFGHValues(g, Math.Abs(_target.x - node.pos.x) + Math.Abs(_target.y - node.pos.y));
			node.nav.status = RangeNode.Status.InOpenSet;
			node.nav.previous = previous != null ? previous.targetnode : null;
			_open.Add(MakeLink(from, node.pos, node, conn, previous));
		}

		private SearchLink PopBest() {
			int best = 0;
			for (int i = 1, n = _open.Count; i < n; i++) {
				if (_open[i].targetnode.nav.f < _open[best].targetnode.nav.f) { best = i; }
			}
			SearchLink link = _open[best];
			_open.RemoveAt(best);
			return link;
		}

		private SearchLink MakeLink(GridPos source, GridPos target, RangeNode node, RangeConnector conn, SearchLink previous) {
			SearchLink link = _nav.linkpool.Allocate();
			link.Set(source, target, node, conn, previous);
			_result.visited.Add(link);
			return link;
		}

		/// <summary>
		/// Filtered connectors, such as a residence's private stairs, only let through agents
		/// that their path component accepts.
		/// </summary>
		private bool CanUse(RangeConnector conn) {
			Entity e = SearchLink.GetPathingEntityOrNull(conn);
			if (e == null || e.components.path == null || !e.config.path.usePathFiltering) {
				return true;
			}
			return e.components.path.CanUseThisPath(_agent);
		}

		private static float GetVerticalCost(RangeConnector conn) {
			Entity e = SearchLink.GetPathingEntityOrNull(conn);
			return (e != null && e.config.path != null) ? e.config.path.vcost : 1f;
		}
	}
}
