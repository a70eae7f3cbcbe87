using System;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.UI.Session.Consultants;
using Game.Util;
using UnityEngine;

namespace Game.UI.Popups {
	/// <summary>
	/// Popup listing one column per visible consultant category, each with upgrade buttons and one
	/// special action.
	/// </summary>
	public class ConsultantPopup : BasePopup {
		private ConsultantManager _ctrl;

		protected override bool _dontHide { get { return true; } }

		protected override GameObject CreateAndAttachGameObject() {
			var go = UIUtil.MakeUIPrefab(UIPrefab.ConsultantPopup, UIUtil.FindCanvas());
			return go;
		}

		protected override void InitializeGameObject() {
			_ctrl = Game.ctx.sim.consultants;

			// The hover card registered here is unregistered in ReleaseGameObject; both must stay
			// paired.
			Game.serv.mouseovers.Register(MouseOverType.ConsultantPopupEntry, new ConsultantMouseOver());
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);

			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("cons.title");
			UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("cons.description");
			GenerateContents();
			RefreshContents();

			// Subscribed after the first refresh; each of these is removed in ReleaseGameObject,
			// so they must stay in step.
			_ctrl.onUpgradesChanged.Add(OnUpgradesChange);
			Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
			Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
		}

		protected override void ReleaseGameObject() {
			Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
			Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
			_ctrl.onUpgradesChanged.Remove(OnUpgradesChange);
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
			Game.serv.mouseovers.Unregister(MouseOverType.ConsultantPopupEntry);
			_ctrl = null;
		}

		private void GenerateContents() {
			var columns = UIUtil.GetChild(_go, "Panel/Columns");
			var defs = Game.serv.globals.settings.economy.consultants;
			foreach (var def in defs) {
				// Categories whose visibility requirements fail get no column at all, and
				// RefreshContents never sees them.
				var satisfied = def.visreqs.AllSatisfied();
				if (!satisfied) {
					continue;
				}
				var col = UIUtil.MakeUIPrefab(UIPrefab.ConsultantColumn, columns);
				UIUtil.AttachSFXToAllButtons(go);
				var ctx = col.AddComponent<CategoryContext>();
				ctx.def = def;
				var trig = col.AddComponent<ConsultantCardTrigger>();
				// Starts unavailable; RefreshContents sets it right away from the office state.
				trig.available = false;
				trig.parent = this;
				GenerateBasicColumn(UIUtil.GetChild(col, "Basic Column"), def, ctx);
				GenerateSpecialColumn(UIUtil.GetChild(col, "Special Column"), def, ctx);
			}
		}

		private void GenerateBasicColumn(GameObject col, ConsultantDefinition def, CategoryContext ctx) {
			var images = UIUtil.GetChild(col, "Images").transform;
			for (var i = 0; i < images.childCount; ++i) {
				images.GetChild(i).gameObject.SetActive(i == def.imageindex);
			}
			ForEachButton(col, (button, buttonindex) => {
				var upctx = button.AddComponent<UpgradeContext>();
				// Buttons beyond the defined upgrades get a null up and are shown blank and
				// disabled in RefreshColumnButtons.
				var has = ctx.def.upgrades != null && buttonindex < ctx.def.upgrades.Count;
				upctx.def = ctx.def;
				upctx.up = !has ? null : ctx.def.upgrades[buttonindex];
				button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
					OnUpgradeClick(upctx);
				});
			});
		}

		private void GenerateSpecialColumn(GameObject col, ConsultantDefinition def, CategoryContext ctx) {
			// In tutorial scenarios the special column stays hidden and gets no SpecialContext,
			// which is why RefreshSpecial returns early there too.
			if (Game.ctx.scenario.tutorial) {
				col.SetActive(false);
				return;
			}
			var images = UIUtil.GetChild(col, "Images").transform;
			for (var i = 0; i < images.childCount; ++i) {
				images.GetChild(i).gameObject.SetActive(i == def.imageindex);
			}
			ForSpecial(col, ctx);
		}

		private void ForEachButton(GameObject column, Action<GameObject, int> action) {
			var buttons = UIUtil.GetChild(column, "Buttons").transform;
			for (var i = 0; i < buttons.childCount; ++i) {
				var go = buttons.GetChild(i).gameObject;
				action(go, i);
			}
		}

		private void ForSpecial(GameObject column, CategoryContext ctx) {
			// Only the first button of the special column is used.
			var btn = UIUtil.GetChild(column, "Buttons").transform.GetChild(0).gameObject;

			var specialctx = btn.AddComponent<SpecialContext>();
			specialctx.def = ctx.def;
			specialctx.special = ctx.def.special;
			btn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
				OnSpecialClick(specialctx);
			});
		}

		private void OnCashChange(Money before, Money after) {
			RefreshContents();
		}

		private void OnTokenChange(TokenType type, int before, int after) {
			RefreshContents();
		}

		private void OnUpgradesChange() {
			RefreshContents();
		}

		private void OnUpgradeClick(UpgradeContext ctx) {
			_ctrl.PayAndActivateUpgrade(ctx.up);
		}

		private void OnSpecialClick(SpecialContext ctx) {
			_ctrl.PromptSpecialAction(ctx.special);
		}

		public void RefreshContents() {
			var columns = UIUtil.GetChild(_go, "Panel/Columns");
			foreach (Transform column in columns.transform) {
				var col = column.gameObject;
				// Every column carries a CategoryContext, added when the columns are built.
				var def = col.GetComponent<CategoryContext>().def;
				var basic = UIUtil.GetChild(col, "Basic Column");
				var unlocked = _ctrl.IsConsultantOfficePlaced(def);
				UIUtil.GetTextMesh(basic, "Text").text = Loc.Get(def.locname);
				UIUtil.GetTextMesh(basic, "Separator").text = Loc.Get(unlocked ? "cons.active" : def.locoffice);
				// Hover reveal is needed only while the office is not placed; otherwise the rows
				// are always shown.
				col.GetComponent<ConsultantCardTrigger>().available = !unlocked;
				UIUtil.GetChild(basic, "Buttons").SetActive(unlocked);
				RefreshColumnButtons(unlocked, basic, def);

				var special = UIUtil.GetChild(col, "Special Column");
				UIUtil.GetChild(special, "Buttons").SetActive(unlocked);
				RefreshSpecial(special, unlocked);
			}
		}

		private void RefreshColumnButtons(bool unlocked, GameObject col, ConsultantDefinition def) {
			ForEachButton(col, (go, i) => {
				var ctx = go.GetComponent<UpgradeContext>();
				var u = ctx == null ? null : ctx.up;
				if (u == null) {
					SetButton(go, false, string.Empty, string.Empty);
					return;
				}
				var built = _ctrl.IsUpgradeActive(u);
				var name = Loc.Get(u.locname);
				if (built) {
					SetButton(go, false, name, Loc.Get("ui.icon.check"));
					return;
				}
				// A built upgrade shows a check regardless of office state; an unbuilt one needs
				// both the office and activation to be allowed.
				var can = unlocked && _ctrl.CanUpgradeBeActivated(u);
				if (can) {
					SetButton(go, true, name, Loc.Get("ui.icon.favors"));
					return;
				}
				SetButton(go, false, name.ColorifyTextMesh("808080FF"), Loc.Get("ui.icon.lock"));
			});
		}

		private void RefreshSpecial(GameObject col, bool unlocked) {
			if (Game.ctx.scenario.tutorial) {
				return;
			}
			var btn = UIUtil.GetChild(col, "Buttons").transform.GetChild(0).gameObject;
			var spctx = btn.GetComponent<SpecialContext>();
			var special = spctx.special;
			var name = Loc.Get(special.locname);
			// A special needs the office, enough to pay and a runnable state; any failure shows it
			// greyed with a lock.
			var can = unlocked && _ctrl.CanAffordSpecial(special) && _ctrl.CanRunSpecial(special);
			if (can) {
				SetButton(btn, true, name, Loc.Get("ui.icon.favors"));
				return;
			}
			SetButton(btn, false, name.ColorifyTextMesh("808080FF"), Loc.Get("ui.icon.lock"));
		}

		private void SetButton(GameObject go, bool enabled, string text, string icon) {
			go.GetComponent<UnityEngine.UI.Button>().enabled = enabled;
			UIUtil.GetTextMesh(go, "Text").text = text;
			UIUtil.GetTextMesh(go, "Icon").text = icon;
		}

		/// <summary>
		/// Takes the column object, not a button, and toggles both of its button rows.
		/// </summary>
		internal void RevealCard(GameObject col, bool show) {
			UIUtil.GetChild(col, "Basic Column/Buttons").SetActive(show);
			UIUtil.GetChild(col, "Special Column/Buttons").SetActive(show);
		}

		public class CategoryContext : MonoBehaviour {
			public ConsultantDefinition def;
		}
		
		public class UpgradeContext : MonoBehaviour {
			public ConsultantDefinition def;
			public ConsultantUpgradeDefinition up;
		}

		public class SpecialContext : MonoBehaviour {
			public ConsultantDefinition def;
			public ConsultantSpecialDefinition special;
		}
	}
}
