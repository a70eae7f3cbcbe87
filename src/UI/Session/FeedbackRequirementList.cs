using System.Collections.Generic;
using System.Text;
using Game.Systems.Requirements;

namespace Game.UI.Session {
	public struct FeedbackRequirementEntry {
		public bool valid;
		public IRequirement req;
		public FeedbackRequirementEntry(bool valid, IRequirement req) {
			this.req = req;
			this.valid = valid;
		}
	}

	/// <summary>
	/// Requirement results collected for display and for a combined pass/fail check.
	/// </summary>
	public class FeedbackRequirementList : List<FeedbackRequirementEntry> {
	    /// <summary>
	    /// Either cheat setting makes this true whatever the entries say; an empty list is also
	    /// true.
	    /// </summary>
	    public bool AllValid() {
			var cheats = Game.serv.globals.settings.cheats;
			if (cheats.allowplacementanywhere || cheats.ignoreallrequirements) { return true; }
			for (int x = 0, xlen = Count; x < xlen; x++) {
				if (!this[x].valid) { return false; }
			}
			return true;
		}
		
		/// <summary>
		/// The newlines are added even when the list is empty. At most max entries are written.
		/// </summary>
		public void PopulateString(StringBuilder sb, int prependNewlines = 1, int max = int.MaxValue) {
			for (int x = 0; x < prependNewlines; x++) { sb.AppendLine(); }
			for (int x = 0, xlen = System.Math.Min(Count, max); x < xlen; x++) {
				var feedbackentry = this[x];
				FeedbackUtil.AddRequirementFeedbackString(sb, feedbackentry.req, feedbackentry.valid);
			}
		}
	}
}
