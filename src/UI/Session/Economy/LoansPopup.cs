using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Game.UI.MouseOvers;
using Game.UI.Popups;

namespace Game.UI.Session.Economy {
	/// <summary>
	/// Lists the visible loan definitions as cards the player can accept or repay, refreshing
	/// whenever loans, cash or tokens change.
	/// </summary>
	public class LoansPopup : BasePopup {

		override protected GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.LoansPopup, UIUtil.FindCanvas());
		}

		// Special flag for loan popup, because payment buttons change state
		// and there is no back button
		override protected bool _dontHide => true;

		override protected void InitializeGameObject() {
			_manager = Game.ctx.sim.economy;
			// The mouseover is registered per open popup and unregistered in ReleaseGameObject, so
			// only one LoansCard handler is live at a time.
			Game.serv.mouseovers.Register(MouseOverType.LoansCard, new LoanMouseOver());
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);
			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("loans.title");
			UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("loans.description", "num", _manager.GetLoanCap());

			var contents = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
			MakeContents(contents);
			RefreshContents();
			// Subscriptions are added after the first RefreshContents and removed in
			// ReleaseGameObject, before _manager is nulled, since the handlers read it.
			_manager.OnLoanChange.Add(OnLoanChange);
			Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
			Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
		}

		override protected void ReleaseGameObject() {
			_manager.OnLoanChange.Remove(OnLoanChange);
			Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
			Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
			Game.serv.mouseovers.Unregister(MouseOverType.LoansCard);
			_manager = null;
		}

		void OnCashChange(Money before, Money after) {
			RefreshContents();
		}

		void OnTokenChange(TokenType type, int before, int after) {
			RefreshContents();
		}

		void OnLoanChange(string id) {
			RefreshContents();
		}

		GameObject MakeCard(){
			var card = UIUtil.MakeUIPrefab(UIPrefab.LoanCard);
			card.AddComponent<LoanCardContext>();
			UIUtil.AttachSFXToAllButtons(card);
			return card;
		}

		/// <summary>
		/// Cards are built once; only their text and state change on refresh. Hidden definitions
		/// get no card, so a card's index is its definition index, not its child position.
		/// </summary>
		void MakeContents(GameObject container) {
			var cont = container.transform;
			var cards = _manager.GetLoanDefinitions();
			for (int x = 0, xlen = cards.Count; x < xlen; x++) {
				if (!cards[x].IsVisible()) { continue; }
				var card = MakeCard();
				var cfg = card.GetComponent<LoanCardContext>();
				cfg.index = x;
				cfg.loandef = cards[x];
				card.GetButton("Accept Button").onClick.AddListener(delegate () { OnCardClick(card); });
				card.transform.SetParent(cont, false);
			}
			var rect = (GameObject)cont.parent.gameObject;
			UIUtil.SetScrollRectElasticity(rect);
			const int purchasecolumns = 2;
			// Rounds up to whole rows for two columns, e.g. 3 cards give (3 + 1) / 2 = 2 rows.
			int purchaserows = (cont.childCount + 1) / purchasecolumns;
			var purchgrid = container.GetComponent<GridLayoutGroup>();
			UIUtil.ForceRectSizeHack(container, purchgrid.cellSize.x * purchasecolumns, purchgrid.cellSize.y * purchaserows);
			UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(rect, "Scrollbar"), true);
		}

		/// <summary>
		/// Recomputes every card from the economy state; loan values are re-evaluated each time, so
		/// they may change between calls.
		/// </summary>
		void RefreshContents() {
			var contents = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
			int childcount = contents.transform.childCount;
			for (int x = 0; x< childcount; x++) {
				GameObject childcard = contents.transform.GetChild(x).gameObject;
				var cfg = childcard.GetComponent<LoanCardContext>();
				var ldef = cfg.loandef;

				Money loanamt = new Money(ldef.loanamt.Evaluate());
				int loandays = (int)ldef.days.Evaluate();
				Money loanpayment = new Money(ldef.paymentamt.Evaluate());

				bool isactive = _manager.IsLoanActive(ldef);
				bool isavailable = _manager.IsLoanAvailable(ldef);

				bool abletomakepayment = false;
				string info;
				if (isactive) {
					var activeloan = _manager.FindActiveLoan(ldef.id);
					// An active loan's button stays enabled only while it can be fully repaid;
					// otherwise it shows the accepted text, greyed out.
					abletomakepayment = activeloan.CanBeFullyRepaid();
					info = Loc.Get("loans.cardactive", "payment", Loc.Money(activeloan.paymentamt), "days", activeloan.daysleft);
				} else {
					abletomakepayment = isavailable;
					info = Loc.Get("loans.cardinfo", "loan", Loc.Money(loanamt), "payment", Loc.Money(loanpayment), "days", loandays);
				}

				string buttontext;
				if (isactive) {
					buttontext = abletomakepayment ? Loc.Get("loans.button.repay") : Loc.Get("loans.button.accepted");
				} else {
					// Unavailable, inactive loans show their info greyed out; active loans keep
					// normal color.
					info = isavailable ? info : TextUtil.ColorifyTextMesh(info, "808080FF");
					buttontext = isavailable ? Loc.Get("loans.button.accept") : Loc.Get("loans.button.invalid");
				}

				childcard.GetTextMesh("Title").text = Loc.Get(ldef.locname);
				childcard.GetTextMesh("Description").text = info;
				buttontext = abletomakepayment ? buttontext : TextUtil.ColorifyTextMesh(buttontext, "808080FF");
				childcard.GetButton("Accept Button").interactable = abletomakepayment;
				childcard.GetTextMesh("Accept Button/Text").text = buttontext;
				// Check icon when active, lock when unavailable, none when it can be taken.
				childcard.GetTextMesh("Icon").text = isactive ? Loc.Get("ui.icon.check") : (isavailable ? string.Empty : Loc.Get("ui.icon.lock"));

				GameObject bannersobj = UIUtil.GetChild(childcard, "Banners");
				// Hide every active banner, then show exactly one, chosen by imageindex clamped to
				// the existing children so an out-of-range index cannot throw.
				UIUtil.WalkChildren(bannersobj, delegate (Transform btr) { btr.gameObject.SetActive(false); }, recursive:false);
				int randix = MathUtil.Clamp(ldef.imageindex, 0, bannersobj.transform.childCount - 1);
				bannersobj.transform.GetChild(randix).gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Clicking an active loan asks to confirm full repayment of the total owed; clicking an
		/// inactive one accepts it at once with no prompt.
		/// </summary>
		void OnCardClick(GameObject card) {
			LoanCardContext ctx = card.GetComponent<LoanCardContext>();
			var activeloan = _manager.FindActiveLoan(ctx.loandef.id);
			if (activeloan != null) {
				var owed = activeloan.TotalAmountOwed();
				OkCancelPopup.Show(Loc.Get("loans.repaypopup", "amt", Loc.Money(owed)), delegate () {
					_manager.FullyRepayLoan(ctx.loandef.id);
					RefreshContents();
				}, null);
			} else {
				Game.ctx.sim.economy.AcceptLoan(ctx.loandef.id);
				// Hides the hover panel so it does not keep showing the pre-acceptance terms.
				Game.serv.mouseovers.OnMouseOut(MouseOverType.LoansCard);
				RefreshContents();
			}
		}

		/// <summary>
		/// Attached to each card so the click handler and the mouseover can find which loan
		/// definition the card stands for.
		/// </summary>
		public class LoanCardContext : MonoBehaviour {
			public int index;
			public LoanDefinition loandef;
		}

		private EconomyManager _manager;
 	}
}
