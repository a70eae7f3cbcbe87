using System.Text;
using Game.UI.MouseOvers;
using UnityEngine;
using Game.Util;
using Game.Services;
using Game.Session.Sim;
using Game.Services.Settings;

namespace Game.UI.Session.Economy {
	/// <summary>
	/// Hover panel for a loan card; it reads the card's LoanCardContext from the hovered object.
	/// </summary>
	public class LoanMouseOver : BaseMouseOver {
		private StringBuilder _sb = new StringBuilder();

		override protected GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.LoanMouseOver);
		}

		public override void OnDestroy() {
			_sb.Length = 0;
			base.OnDestroy();
		}

		// Constantly reevaluates requirements and repopulates
		public override void RefreshGameObject() {
			var ctx = context.GetComponent<LoansPopup.LoanCardContext>();
			LoanDefinition loandef = ctx.loandef;
			Money loan = new Money(loandef.loanamt.Evaluate());
			var activeloan = Game.ctx.sim.economy.FindActiveLoan(loandef.id);
			if (activeloan != null) {
				int payment = activeloan.paymentamt;
				int daysleft = activeloan.daysleft;
				var owed = activeloan.TotalAmountOwed();
				_sb.AppendLine(Loc.Get("loans.cardactivemo", "desc", Loc.Get(loandef.locmouseover), "total", Loc.Money(owed), "loan", Loc.Money(loan), "payment", Loc.Money(payment), "days", daysleft));
				FeedbackUtil.AppendRequirementsFeedback(_sb, loandef.reqs, true);
				// Explains why the repay button is disabled on the card.
				if (!activeloan.CanBeFullyRepaid()) {
					_sb.AppendLine();
					_sb.AppendLine(Loc.Get("loans.cannotrepay"));
				}
			} else {
				Money payment = new Money(loandef.paymentamt.Evaluate());
				int days = (int)loandef.days.Evaluate();
				
				_sb.AppendLine(Loc.Get("loans.cardmo", "desc", Loc.Get(loandef.locmouseover), "loan", Loc.Money(loan), "payment", Loc.Money(payment), "days", days));
				FeedbackUtil.AppendRequirementsFeedback(_sb, loandef.reqs, true);
				// The cap note appears for any inactive loan, whether or not its own requirements
				// are met.
				if (Game.ctx.sim.economy.IsAtLoanCap()) {
					_sb.AppendLine();
					_sb.AppendLine(Loc.Get("loans.atcap", "num", Game.ctx.sim.economy.GetLoanCap()));
				}
			}
			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}
	}
}
