using System;
using Game.Services;
using Game.Session.Sim;
using Game.UI.Popups;
using Game.Util;
using UnityEngine.Events;

namespace Game.UI.Session.Economy {
	/// <summary>
	/// Popup showing today's cashflow breakdown and the player's current cash, with a toggle for
	/// the daily budget setting.
	/// </summary>
	public class CashflowPopup : BasePopup {

		override protected UnityEngine.GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.CashflowTodayPopup, UIUtil.FindCanvas());
		}

		override protected void InitializeGameObject() {
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);
			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("budget.cash.title");
			UIUtil.GetTextMesh(_go, "Panel/Explain Button/Text").text = Loc.Get("budget.explain");
			UIUtil.GetButton(_go, "Panel/Explain Button").onClick.AddListener(delegate() {
				global::Game.UI.Session.Ada.AdaReport.Show(global::Game.UI.Session.Ada.AdaReport.Type.BudgetDetails);
			});
			UIUtil.GetButton(_go, "Panel/More Button").onClick.AddListener(OnMoreButton);
			UIUtil.GetTextMesh(_go, "Panel/Toggle/Label").text = Loc.Get("budget.cash.toggle");
			// Set the toggle's state before adding the listener, so the initial assignment does
			// not write the setting back to the economy.
			UIUtil.GetChild(_go, "Panel/Toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = Game.ctx.sim.economy.IsDailyBudgetEnabled();
			UIUtil.GetChild(_go, "Panel/Toggle").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.AddListener(OnToggleChanged);
			RefreshContents();
			Game.instance.ReclaimMemoryAsync(waitForGC: true);
		}

		override protected void ReleaseGameObject() {
			UIUtil.GetChild(_go, "Panel/Toggle").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.RemoveAllListeners();
			// Every listener added in InitializeGameObject is removed here, so a reopened popup
			// does not fire handlers twice.
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Panel/More Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Panel/Explain Button").onClick.RemoveAllListeners();
		}

		public void RefreshContents() {
			UpdateBudgetDescription();
		}

		public override void OnPushed(object stack) {
			base.OnPushed(stack);
			Game.serv.audio.PlayUISFX(Assets.Code.Music.UIEffectType.GetPaid);
		}

		void OnToggleChanged(bool newvalue) {
			Game.ctx.sim.economy.SetDailyBudgetEnabled(newvalue);
		}

		void OnMoreButton() {
			Game.serv.dialogs.AddPopup(new RentPopup());
		}

		/// <summary>
		/// Builds the whole text in the shared builder; ToStringAndReset empties it, so the next
		/// refresh starts clean.
		/// </summary>
		void UpdateBudgetDescription() {
			var day = Game.ctx.sim.player.history.today;

			_sb.AppendLine(Loc.Get("budget.cash.start", "amt", Loc.Money(day.start)));
			_sb.AppendLine();

			_sb.AppendLine(Loc.Get("budget.cash.rtitle"));
			_sb.AppendLine(Loc.Get("budget.cash.rrevs", "amt", Loc.Money(day.SumRecurRevs())));
			_sb.AppendLine(Loc.Get("budget.cash.rexps", "amt", Loc.Money(day.SumRecurExps())));
			
			_sb.AppendLine(Loc.Get("budget.cash.otitle"));
			_sb.AppendLine(Loc.Get("budget.cash.orevs", "amt", Loc.Money(day.SumOtherRevs())));
			_sb.AppendLine(Loc.Get("budget.cash.oexps", "amt", Loc.Money(day.SumOtherExps())));
			_sb.AppendLine();

			// The summary shows the player's cash now, not a computed start plus revenues minus
			// expenses, so the two can differ.
			_sb.AppendLine(Loc.Get("budget.cash.summary", "amt", Loc.Money(Game.ctx.sim.player.cash)));
			UIUtil.GetTextMesh(_go, "Panel/Budget Text").text = _sb.ToStringAndReset();
		}

		private System.Text.StringBuilder _sb = new System.Text.StringBuilder();
	}
}
