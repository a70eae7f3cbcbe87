using System.Text;
using Game.Services;
using Game.Session.Sim;

namespace Game.Systems.Grants {

	public class GrantPrestige : IGrant {
		public float value;

		public GrantPrestige() { }

		public string Describe() {
			return Loc.Get("grants.prestige", "value", value.ToString());
		}

		/// <summary>
		/// Applies directly to the live session prestige; calling it twice grants the value twice.
		/// </summary>
		public void Perform() {
			Game.ctx.sim.prestige.ApplyPrestigeGrant(value);
		}
	}

	public class GrantTokens : IGrant {
		public TokenType type;
		public int value;

		public GrantTokens() { }
		
		public string Describe() {
			string name = TokenUtil.GetTokenLoc(type);
			return Loc.Get("grants.tokens", "name", name, "value", value.ToString());
		}

		public void Perform() {
			Game.ctx.sim.player.IncrementTokens(type, value);
		}

	}

	public class Grants : System.Collections.Generic.List<IGrant> {

		public Grants() { }

		/// <summary>
		/// Grants run in list order, with no rollback if a later one throws.
		/// </summary>
		public void Perform() {
			foreach (IGrant grant in this) {
				grant.Perform();
			}
		}

		/// <summary>
		/// One line per grant, appended to the caller's builder without clearing it first.
		/// </summary>
		public void Describe(StringBuilder sb) {
			foreach (IGrant grant in this) {
				sb.AppendLine(grant.Describe());
			}
		}
	}
}
