/*
 * Shows one column per medal of the current scenario, each with a localized title and description,
 * and shows a medal image only for completed medals. Opening the popup registers the medal hover
 * tip and releasing it unregisters the tip. Each column carries a MedalsContext, whose level tells
 * that tip which medal to describe. Its highlighted flag makes the column pulse when the level
 * matches the one passed to the constructor.
 */
using Game.Services;
using Game.Session.Quests;
using Game.UI.MouseOvers;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Game.UI.Session.Scenarios {
	public class MedalsPopup : BasePopup {

		/// <summary>
		/// Per-column state read by the hover tip; when highlighted, Update sets every visible
		/// medal image's alpha to the absolute sine of time, cycling from opaque to transparent
		/// about every 3.14 seconds.
		/// </summary>
		public class MedalsContext : MonoBehaviour {
			public int level;
			public bool highlighted;

			void Update() {
				if (!highlighted) {
					return;
				}
				var tr = UIUtil.GetChild(gameObject, "Medals").transform;
				for (int i = 0, n = tr.childCount; i < n; ++i) {
					var child = tr.GetChild(i);
					if (child.gameObject.activeSelf) {
						Image button = child.gameObject.GetComponent<Image>();
						button.color = new Color(1, 1, 1, Mathf.Abs(Mathf.Sin(Time.time)));
					}
				}
			}
		}

		public int highlightedLevel = -1;

		public MedalsPopup(int highlightedLevel = -1) {
			this.highlightedLevel = highlightedLevel;
		}

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(
				UIPrefab.MedalsPopup,
				UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			var scenario = serv.scenarios.GetCurrentScenarioDefinition();
			serv.mouseovers.Register(MouseOverType.MedalsMouseover, new MedalsMouseOver());
			UIUtil.GetButton(this._go, "Panel/Close Button").onClick.SetListener(Close);
			UIUtil.GetTextMesh(this._go, "Panel/Title").text = Loc.Get("scenario.medals.title", "title", Loc.Get(scenario.locname));
			this.MakeAndUpdateColumns();
		}

		protected override void ReleaseGameObject() {
			serv.mouseovers.Unregister(MouseOverType.MedalsMouseover);
		}

		void MakeAndUpdateColumns() {
			var columnscontainer = UIUtil.GetChild(this._go, "Panel/Columns");
			var medals = serv.scenarios.GetMedalDefinitions(ctx.scenario.scenarioid);
			if (medals == null) {
				Logger.Warning("Missing scenario conditions for " + ctx.scenario.scenarioid);
				return;
			}

			foreach (var medal in medals) {
				var col = UIUtil.MakeUIPrefab(UIPrefab.MedalsColumn, columnscontainer);
				UIUtil.GetTextMesh(col, "Title").text = Loc.Get(medal.locname);
				UIUtil.GetTextMesh(col, "Description").text = Loc.Get(medal.locdesc);
				var medalscontext = col.AddComponent<MedalsContext>();
				medalscontext.level = medal.level;
				medalscontext.highlighted = medal.level == this.highlightedLevel;

				var medalscontainer = UIUtil.GetChild(col, "Medals").transform;
				// Only the child whose index equals the medal level is shown, and only when the
				// medal is completed. For example, a completed level-2 medal shows child 2 and
				// hides the rest, while an uncompleted medal hides all of them.
				bool completed = ctx.medals.IsMedalCompletedInScenario(medal.id);
				for (int i = 0, n = medalscontainer.childCount; i < n; ++i) {
					bool active = completed && (i == medal.level);
					medalscontainer.GetChild(i).gameObject.SetActive(active);
				}
			}
		}
	}
}
