using Game.Session.Board;
using Game.Util;
using MideTra.Utils;

namespace Game.Systems.Events {

	/// <summary>
	/// Pooled object; fields are overwritten by Set on allocation and cleared by Reset when freed.
	/// </summary>
	public class GameEvent : IObjectPoolElement {
		public GameEventType type;
		public int eid;
		public GridPos? pos;
		public string context;

		public GameEvent() { }

		public void Set(GameEventType type, int eid, GridPos? pos, string context = null) {
			this.type = type;
			this.eid = eid;
			this.pos = pos;
			this.context = context;
		}

		public void Set(GameEventType type, string context) {
			this.type = type;
			this.eid = 0;
			this.pos = null;
			this.context = context;
		}

		/// <summary>
		/// Clears the context string and position so a pooled instance holds no data from its
		/// previous use.
		/// </summary>
		public void Reset() {
			Set(GameEventType.None, 0, null, null);
		}

	}
}
