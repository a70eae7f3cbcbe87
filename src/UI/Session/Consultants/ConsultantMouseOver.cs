using UnityEngine;
using System.Text;
using Game.UI.Popups;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.Util;

namespace Game.UI.Session.Consultants {
	/// <summary>
	/// Hover card text for the consultant popup, tried as an upgrade button, then a category
	/// column, then a special action.
	/// </summary>
	public class ConsultantMouseOver : MouseOvers.BaseMouseOver {
		private StringBuilder _sb = new StringBuilder();

		protected override GameObject CreateGameObject() {
			var go = UIUtil.MakeUIPrefab(UIPrefab.ConsultantMouseOver);
			return go;
		}

		public override void OnDestroy() {
			_sb.Length = 0;
			base.OnDestroy();
		}

		/// <summary>
		/// The first builder that recognises the hovered object wins; if none does, the card is
		/// hidden and the builder is emptied.
		/// </summary>
		public override void RefreshGameObject() {
			var segresult = TryRefreshFromButton();
			if (!segresult) {
				segresult = TryRefreshFromCategory();
			}
			if (!segresult) {
				segresult = TryRefreshFromSpecial();
			}
			go.SetActive(segresult);
			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}

		private bool TryRefreshFromButton() {
			// Buttons without an upgrade still carry an UpgradeContext with a null up, so both
			// must be checked before falling through.
			var upctx = context.GetComponent<ConsultantPopup.UpgradeContext>();
			if (upctx == null || upctx.up == null) {
				return false;
			}
			// Active upgrades show only their info, with no costs or requirements.
			if (Game.ctx.sim.consultants.IsUpgradeActive(upctx.up)) {
				_sb.AppendLine(Loc.Get("cons.built.upgrade"));
				_sb.AppendLine();
				_sb.AppendLine(Game.ctx.sim.consultants.GetUpgradeInfo(upctx.up));
				return true;
			}
			_sb.AppendLine(Game.ctx.sim.consultants.GetUpgradeInfo(upctx.up));
			_sb.AppendLine();
			var finalcost = (Money)upctx.up.cashcost.Evaluate();
			_sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(finalcost));
			// The favor cost is negated before it goes to the token feedback string.
			var cost = Game.ctx.sim.consultants.GetNextUpgradeCost();
			_sb.AppendLine(FeedbackUtil.MakeTokenCostFeedbackString(TokenType.Favors, -cost));
			FeedbackUtil.PopulateGameStateRequirements(upctx.up.reqs, _sb, 1, null);
			return true;
		}

		private bool TryRefreshFromCategory() {
			// Category context lives on the column, the parent of the hovered object, not on the
			// object itself.
			var catctx = context.transform.parent.gameObject.GetComponent<ConsultantPopup.CategoryContext>();
			if (catctx == null || catctx.def == null) {
				return false;
			}
			_sb.AppendLine(Loc.Get(catctx.def.locdesc));
			_sb.AppendLine();
			var built = Game.ctx.sim.consultants.IsConsultantOfficePlaced(catctx.def);
			if (built) {
				_sb.Append(Loc.Get("cons.built"));
			} else {
				FeedbackUtil.AppendRequirementsFeedback(_sb, catctx.def.reqs);
			}
			return true;
		}

		private bool TryRefreshFromSpecial() {
			var spctx = context.GetComponent<ConsultantPopup.SpecialContext>();
			if (spctx == null) {
				return false;
			}
			var special = spctx.special;
			// Only aesthetics specials fill the "value" argument of their description with the
			// evaluated payout.
			if (special.actiontype == ConsultantManager.SpecialActionType.Aesthetics) {
				_sb.AppendLine(Loc.Get(special.locdesc, "value", special.payout.Evaluate()));
			} else {
				_sb.AppendLine(Loc.Get(special.locdesc));
			}
			_sb.AppendLine();
			// Specials show a cash cost of zero; their price is the favor cost below.
			var finalcost = (Money)0;
			_sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(finalcost));
			var cost = Game.ctx.sim.consultants.GetNextUpgradeCost();
			_sb.AppendLine(FeedbackUtil.MakeTokenCostFeedbackString(TokenType.Favors, -cost));
			FeedbackUtil.PopulateGameStateRequirements(special.reqs, _sb, 1, null);
			// The explanation is added only when the special cannot run and one is defined.
			if (!Game.ctx.sim.consultants.CanRunSpecial(special) && special.locexplain != null) {
				_sb.AppendLine();
				_sb.AppendLine(Loc.Get(special.locexplain));
			}
			return true;
		}
	}
}
