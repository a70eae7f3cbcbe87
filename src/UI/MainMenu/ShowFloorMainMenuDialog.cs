using System;
using System.Collections.Generic;
using Game.UI;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.MainMenu {
	/// <summary>
	/// Trade-show menu offering tutorials, sandbox and two preset scenarios.
	/// </summary>
	public class ShowFloorMainMenuDialog : BaseDialog {
		public ShowFloorMainMenuDialog() : base(true) {
		}

		protected override GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.MenuShowFloor, UIUtil.FindCanvas());
		}

		void InitializeButton(string name, Action listener, bool enabled = true, bool interactable = true) {
			var button = UIUtil.GetButton(_go, name);
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => TimerUtil.RunNextFrame(listener));
			button.gameObject.SetActive(enabled);
			button.interactable = interactable;
			UIUtil.GetTextMesh(button.gameObject, "Text").color = (interactable) ? Color.white : Color.gray;
		}

		protected override void InitializeGameObject() {
			// As on the main menu, an expired build hides every button.
			var cheated = Game.settings.isExpired;

			InitializeButton("Menu Panel/Buttons/Tutorials", () => {
				Game.serv.dialogs.AddPopup(new TutorialsPopup());
			}, enabled: !cheated);

			InitializeButton("Menu Panel/Buttons/Sandbox", () => {
				Game.serv.dialogs.AddPopup(new NewGamePopup());
			}, enabled: !cheated);

			InitializeButton("Other Panel/Buttons/Easy Scenario", () => {
				Game.serv.dialogs.AddPopup(new ShowFloorScenarioPopup(new ShowFloorScenarioPopup.Config {
					scenario = "scenario-1",
					name = "Merchandise Mart",
					desc = "When it opened in 1930, the Merchandise Mart in Chicago was the largest building in the world. " +
					"While it's not extremely tall, it sits on a massive lot that covers nearly two entire city blocks. " +
					"It's so massive that it has its own subway station and postal code. Your challenge is to duplicate " +
					"that achievement."

				}));

			}, enabled: !cheated);

			InitializeButton("Other Panel/Buttons/Hard Scenario", () => {
				Game.serv.dialogs.AddPopup(new ShowFloorScenarioPopup(new ShowFloorScenarioPopup.Config {
					scenario = "scenario-18",
					name = "Las Vegas",
					desc = "The Tourist Commission would like you to build a resort to rival all others, the last word in " +
					"mega-resorts. Have shows, casinos, stores, restaurants and luxury accommodations all assembled together in " +
					"one amazing resort and the bookings (and hotel taxes) should pour in!"

				}));

			}, enabled: !cheated);


			RefreshVersionString();
		}


		protected override void ReleaseGameObject() {

		}

		internal void OnCancel() {
			// Confirming calls Hide, returning to the main menu.
			OkCancelPopup.Show("Are you sure you want to return to the main menu?\n\nYou can bring back this menu later, by choosing 'Return to Demo Menu' later from the main menu.", Hide);
		}


		void RefreshVersionString() {
			var preText = string.Empty;
			if (!Game.settings.isRelease) {
				// Unlike the main menu, the newline is appended only after the optional expiry
				// line.
				preText = "<b>DEMO BUILD. Confidential. Do not distribute.</b>";
				if (Game.settings.expiration != null) {
					var date = Game.settings.expiration.Value.ToShortDateString();
					if (Game.settings.isExpired) {
						preText += " <b><color=#ff0000>This build expired on: " + date + "</color></b>";
					} else {
						preText += " <b>Build expires on: " + date + "</b>";
					}
				}

				preText += "\n";
			}

			var epilogue = Services.Loc.Get("startmenu.epilogue",
											"ver", Game.settings.GetVersionString(),
											"build", Game.settings.build);

			UIUtil.GetTextMesh(_go, "Version Panel/Version").text = preText + epilogue;
		}
	}


	/// <summary>
	/// Lets the player start a preset scenario fresh or from one of two saved demo states.
	/// </summary>
	public class ShowFloorScenarioPopup: Popups.BasePopup {
		public Config config;

		readonly Dictionary<string, List<string>> _demoLevels;

		public ShowFloorScenarioPopup(Config config) {
			// Each list holds exactly three entries matching the three choice rows; null means
			// start from scratch.
			_demoLevels = new Dictionary<string, List<string>> {
				{ "scenario-1", new List<string> { null, "Scenarios/Demo/Scenario1_1", "Scenarios/Demo/Scenario1_2" } },
				{ "scenario-18", new List<string> { null, "Scenarios/Demo/Scenario2_1", "Scenarios/Demo/Scenario2_2" } },
			};

			this.config = config;
		}

		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.ShowFloorScenarioPopup, UIUtil.FindCanvas());
		}

		public struct Config {
			public string name;
			public string desc;
			public string scenario;
		}

		protected override void InitializeGameObject() {
			var lvls = _demoLevels.FindOrNull(config.scenario);
			// The count check guards the loop below, which indexes choice rows one to one.
			if (lvls == null || lvls.Count != 3) {
				Logger.Error("Invalid demo levels definition for " + config.name);
				return;
			}

			UIUtil.GetTextMesh(_go, "Panel/Title").text = config.name;
			UIUtil.GetTextMesh(_go, "Panel/Description").text = config.desc;

			UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);

			var choicesTr = UIUtil.GetChild(_go, "Panel/Choices").transform;
			// The prefab's Choices child must have at least as many children as entries, or
			// GetChild throws.
			for (int i=0; i<lvls.Count; i++) {
				InitButton(choicesTr.GetChild(i).gameObject, lvls[i]);
			}
		}

		void InitButton(GameObject row, string filepath) {
			// AddListener, not SetListener, so reinitializing would stack handlers.
			UIUtil.GetButton(row, "Button").onClick.AddListener(() => Start(filepath));
		}

		protected override void ReleaseGameObject() {
		}

		void Start(string filepath) {
			// The popup closes before the scenario starts or loads.
			Close();
			if (filepath == null) {
				Game.serv.scenarios.StartScenarioFromScratch(config.scenario);
			} else {
				Game.serv.scenarios.LoadDemoScenario(filepath);
			}
		}
	}
}
