using System.Collections.Generic;
using System.Text;
using Game.Systems.Requirements;

namespace Game.UI.Session {
	/// <summary>
	/// Free-text comments, one line each, appended in list order.
	/// </summary>
	public class CommentList : List<string> {
		public void PopulateString(StringBuilder sb, bool prependNewline) {
			// The newline is added even when the list is empty.
			if (prependNewline) { sb.AppendLine(); }
			for (int x = 0, xlen = Count; x < xlen; x++) {
				sb.AppendLine(this[x]);
			}
		}
	}
}
