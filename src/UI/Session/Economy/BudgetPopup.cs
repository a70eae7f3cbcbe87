using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Services;
using Game.UI.Popups;
using Game.UI.Session.Ada;
using Game.Session.Sim;
using Game.Util;
using Assets.Code.Music;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.Economy {
	public class BudgetPopup : BasePopup {
		/// <summary>
		/// Chart texture size in pixels, 190 by 100.
		/// </summary>
		private readonly Rect CHART_SIZE = new Rect(0, 0, 190, 100);

		private Texture2D _chart;
		private StringBuilder _sb = new StringBuilder();

		protected override GameObject CreateAndAttachGameObject() {
			var go = UIUtil.MakeUIPrefab(UIPrefab.BudgetPopup, UIUtil.FindCanvas());
			return go;
		}

		protected override void InitializeGameObject() {
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);
			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("budget.title");
			// The day count is read once on open and is not updated by RefreshContents.
			UIUtil.GetTextMesh(_go, "Panel/Chart/Left Text").text = Loc.Get("budget.lefttext", "num", Game.ctx.sim.player.history.dailies.Count);
			UIUtil.GetTextMesh(_go, "Panel/Chart/Right Text").text = Loc.Get("budget.righttext");
			UIUtil.GetTextMesh(_go, "Panel/Explain Button/Text").text = Loc.Get("budget.explain");
			UIUtil.GetButton(_go, "Panel/Explain Button").onClick.AddListener(() => {
				AdaReport.Show(AdaReport.Type.BudgetOverview);
			});
			UIUtil.GetButton(_go, "Panel/More Button").onClick.AddListener(OnMoreButton);
			UIUtil.GetTextMesh(_go, "Panel/Toggle/Label").text = Loc.Get("budget.toggle");
			UIUtil.GetChild(_go, "Panel/Toggle").GetComponent<Toggle>().isOn = Game.ctx.sim.economy.IsDailyBudgetEnabled();
			UIUtil.GetChild(_go, "Panel/Toggle").GetComponent<Toggle>().onValueChanged.AddListener(OnToggleChanged);

			_chart = new Texture2D((int)CHART_SIZE.width, (int)CHART_SIZE.height, TextureFormat.ARGB32, false);
			var image = UIUtil.GetChild(_go, "Panel/Chart/Image").GetComponent<Image>();
			// Assigned to the material's texture, so the drawing shows without rebuilding the
			// Image.
			image.material.mainTexture = _chart;
			RefreshContents();
			Game.instance.ReclaimMemoryAsync(true);
		}

		protected override void ReleaseGameObject() {
			UIUtil.GetChild(_go, "Panel/Toggle").GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Panel/More Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Panel/Explain Button").onClick.RemoveAllListeners();
		}

		public void RefreshContents() {
			UpdateChart();
			UpdateBudgetDescription();
		}

		public override void OnPushed(object stack) {
			base.OnPushed(stack);
			Game.serv.audio.PlayUISFX(UIEffectType.GetPaid);
		}

		private void OnToggleChanged(bool newvalue) {
			Game.ctx.sim.economy.SetDailyBudgetEnabled(newvalue);
		}

		private void OnMoreButton() {
			Game.serv.dialogs.AddPopup(new RentPopup());
		}

		private void UpdateBudgetDescription() {
			var daily = Game.ctx.sim.player.history.yesterday;
			_sb.AppendLine(Loc.Get("budget.desc.header"));
			// Revenue is the sum of yesterday's positive entries, expenses the sum of its negative
			// ones.
			_sb.AppendLine(Loc.Get("budget.desc.revs", "amt", Loc.Money(daily.SumPositive())));
			_sb.AppendLine(Loc.Get("budget.desc.exps", "amt", Loc.Money(daily.SumNegative())));
			UIUtil.GetTextMesh(_go, "Panel/Budget Text").text = _sb.ToStringAndReset();
		}
		
		private void UpdateChart() {
			var red = Color.gray;
			// Clears to transparent before the axes and lines are drawn again.
			_chart.DrawFilledRectangle(CHART_SIZE, Color.clear);
			_chart.DrawLine(0, 0, 0, (int)CHART_SIZE.height, red);
			_chart.DrawLine(0, 0, (int)CHART_SIZE.width, 0, red);
			DrawValues();
			_chart.Apply();
		}
		
		private void DrawValues() {
			var history = Game.ctx.sim.player.history;
			// One shared scale for both lines, so revenue and expenses compare at the same height.
			var daymax = history.dailies.Max(daily => (int)daily.GetLargerSumAbsolute());
			DrawValues(history.dailies, false, new Color32(255, 46, 46, 255), daymax);
			DrawValues(history.dailies, true, new Color32(114, 204, 92, 255), daymax);
		}
		
		private void DrawValues(List<DailyLedger> dailies, bool positive, Color color, float max) {
			var p0 = Vector2.zero;
			var p1 = Vector2.zero;
			// Leaves margin for the line drawn one pixel to the right and one pixel above.
			float width = _chart.width - 3;
			float height = _chart.height - 2;
			// The oldest entry, at index 0, is never drawn; i = 0 is the newest day at the left
			// edge. With 5 dailies, last = 4 and x steps 0, 62.3, 124.7, 187 across width 187.
			for (int i = 0, last = dailies.Count - 1; i < last; ++i) {
				var daily = dailies[dailies.Count - (i + 1)];
				// Expenses are negated so both lines rise upward from the zero line.
				var amount = !positive ? -daily.SumNegative() : daily.SumPositive();
				var x = i * width / (last - 1);
				// A zero maximum puts every point on the bottom line instead of dividing by zero.
				var y = max == 0 ? 0 : height * ((float)amount / max);
				p1 = new Vector2(x, y);
				if (i > 0) {
					_chart.DrawLine(p0, p1, color);
					// Drawn three times with one-pixel offsets to make the line thicker.
					_chart.DrawLine(p0.Add(0, 1), p1.Add(0, 1), color);
					_chart.DrawLine(p0.Add(1, 0), p1.Add(1, 0), color);
				}
				p0 = p1;
			}
		}
	}
}
