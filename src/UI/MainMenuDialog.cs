using System;
using Game.Screens;
using Game.Services.Filesystem;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.Services.Platform;

namespace Game.UI {

	/// <summary>
	/// Main menu; when the build is expired, all buttons but Quit are hidden.
	/// </summary>
	public class MainMenuDialog : BaseDialog {

		string _notification = string.Empty;

		public MainMenuDialog() : base(true) {

		}

		public string Notification {
			get { return _notification; }
			set { _notification = value; RefreshVersionString(); }
		}

		protected override GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.MenuMain, UIUtil.FindCanvas());
		}

		void InitializeButton(string name, Action listener, bool enabled = true, bool interactable = true) {
			var button = UIUtil.GetButton(_go, name);
			button.onClick.RemoveAllListeners();
			// Deferring to the next frame keeps the listener from running during the click
			// dispatch.
			button.onClick.AddListener(() => TimerUtil.RunNextFrame(listener));
			button.gameObject.SetActive(enabled);
			button.interactable = interactable;
			// Non-interactable buttons get grey text because the button's own tint does not reach
			// it.
			UIUtil.GetTextMesh(button.gameObject, "Text").color = (interactable) ? Color.white : Color.gray;
		}

		protected override void InitializeGameObject() {
			// An expired build is treated as cheated.
			var cheated = Game.settings.isExpired;

			Game.serv.loc.OnLanguageChanged.Add(OnLanguageChanged);

			InitializeButton("Menu Panel/Buttons/Start", () => {
				Game.serv.dialogs.AddPopup(new NewGamePopup());
			}, enabled: !cheated);

			InitializeButton("Menu Panel/Buttons/Load", () => {
				Game.serv.dialogs.AddPopup(new SaveLoadPopup(LoadSaveOperation.Load));
			}, enabled: !cheated,
			interactable: (Game.serv.saveload.GetSaveFiles().Count > 0));

			InitializeButton("Menu Panel/Buttons/Scenarios", () => {
				Game.serv.dialogs.AddPopup(new ScenarioPopup());
			}, enabled: !cheated);

			InitializeButton("Menu Panel/Buttons/ShowFloor", () => {
				SwitchToShowFloorMainMenu();
			}, enabled: !cheated && Game.settings.isShowFloorMainMenuEnabled);

			InitializeButton("Other Panel/Buttons/Tutorial", () => {
				Game.serv.dialogs.AddPopup(new TutorialsPopup());
			}, enabled: !cheated);

			InitializeButton("Other Panel/Buttons/Mods", () => {
				Game.serv.dialogs.AddPopup(new ModsPopup());
			}, enabled: !cheated && Game.serv.mods.IsModdingEnabled);

			InitializeButton("Other Panel/Buttons/Options", () => {
				Game.serv.dialogs.AddPopup(new OptionsPopup());
			}, enabled: !cheated);

			InitializeButton("Other Panel/Buttons/Quit", Game.instance.Stop);

			// The tutorial pulse only starts once per session; see MainMenuPulseButton.Show.
			if (Game.serv.saveload.isFirstSession) {
				var pulse = UIUtil.GetChild(_go, "Other Panel/Buttons/Tutorial").AddComponent<MainMenuPulseButton>();
				pulse.Show();
			}

			UIUtil.GetButton(_go, "Version Panel/MideTra Button").onClick.SetListener(() => {
				Application.OpenURL("http://www.studio.example");
			});

			UIUtil.GetButton(_go, "Version Panel/Obvono Button").onClick.SetListener(() => {
				Application.OpenURL("http://www.publisher.example");
			});

			UIUtil.GetButton(_go, "Version Panel/Social/Facebook").onClick.SetListener(() => {
				Application.OpenURL("https://www.facebook.com/examplestudiogames");
			});

			UIUtil.GetButton(_go, "Version Panel/Social/Twitter").onClick.SetListener(() => {
				Application.OpenURL("http://www.twitter.com/examplestudio_games");
			});

			UIUtil.GetButton(_go, "Version Panel/Social/Email").onClick.SetListener(() => {
				Application.OpenURL("http://www.studio.example/secretproject/");
			});

			// Rebuilds the theme list from installed packs before the first background is shown.
			MenuBackgroundUtil.Initialize();

			// Background and logo use the same theme index so they always match.
			MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "BG Panel"));
			MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "Logo Panel/Logos"));

			var bgbut = UIUtil.GetButton(_go, "Logo Panel/BG Button");
			// The rotator button is hidden when only the default theme exists.
			bgbut.gameObject.SetActive(MenuBackgroundUtil.HasMultipleBackgrounds);

			bgbut.onClick.SetListener(SwitchToNextBG);
			UIUtil.GetButtonTextMesh(bgbut).text = MenuBackgroundUtil.MakeImageRotatorTextLabel();

			RefreshRecoPanel();
			RefreshVersionString();
			RefreshDLCPanel();
			Game.serv.achievements.OnMainMenuShowing();

			// The handler is removed again in ReleaseGameObject; both subscriptions must stay
			// paired there.
			Game.serv.remotesettings.OnInitializationFinished.Add(RefreshRecoPanel);
		}

		protected override void ReleaseGameObject() {
			// Unsubscribing keeps the services from calling back into a released dialog.
			Game.serv.remotesettings.OnInitializationFinished.Remove(RefreshRecoPanel);
			Game.serv.loc.OnLanguageChanged.Remove(OnLanguageChanged);
		}


		void SwitchToShowFloorMainMenu() {
			var gs = Game.serv.screens.Peek() as GSMainMenu;
			if (gs != null && gs.showmenu != null) {
				gs.showmenu.Show();
			}
		}

		PackID GetRandomNotInstalledDLC() {
			return PackID.None;
		}

		void RefreshDLCPanel() {
			var id = GetRandomNotInstalledDLC();
			// PackID.None means no panel; otherwise the upper-cased enum name selects the matching
			// child.
			var name = (id != PackID.None) ? Enum.GetName(typeof(PackID), id).ToUpperInvariant() : null;

			var dlcpanel = UIUtil.GetChild(_go, "Version Panel/DLC Panel");
			if (name == null) {
				dlcpanel.SetActive(false);
			} else {
				dlcpanel.SetActive(true);
				UIUtil.ShowOnlyNamedChild(UIUtil.GetChild(dlcpanel, "Button"), name);
				UIUtil.GetButton(dlcpanel, "Button").onClick.SetListener(OnDLCPanelClick);
			}
		}

		void OnDLCPanelClick() {
		}
		
		void SwitchToNextBG() {
			MenuBackgroundUtil.SwitchToNextBackgroundImage();
			MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "BG Panel"));
			MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "Logo Panel/Logos"));

			var bgbut = UIUtil.GetButton(_go, "Logo Panel/BG Button");
			UIUtil.GetButtonTextMesh(bgbut).text = MenuBackgroundUtil.MakeImageRotatorTextLabel();
		}


		void RefreshVersionString() {
			var preText = string.Empty;
			if (!Game.settings.isRelease) {
				preText = "<b>TEST BUILD. Do not distribute.</b>\n";
				if (Game.settings.expiration != null) {
					var date = Game.settings.expiration.Value.ToShortDateString();
					if (Game.settings.isExpired) {
						preText += "<b><color=#ff0000>This build expired on: " + date + "</color></b> ";
					} else {
						preText += "<b>Build expires on: " + date + "</b> ";
					}
				}
			}

			var epilogue = Services.Loc.Get("startmenu.epilogue",
											"ver", Game.settings.GetVersionString(),
											"build", Game.settings.build);

			// A non-empty notification goes on its own line after the epilogue.
			var notif = (!string.IsNullOrEmpty(_notification)) ? "\n" + _notification : string.Empty;

			UIUtil.GetTextMesh(_go, "Version Panel/Version").text = preText + epilogue + notif;
		}

		internal void OnLanguageChanged() {
			RefreshRecoPanel();
			RefreshVersionString();
		}




		public void RefreshRecoPanel() {
			var reco = UIUtil.GetChild(_go, "Thank You Panel");
			reco.SetActive(false);
		}
	}

	/// <summary>
	/// Pulses the text color of a button's children until hidden.
	/// </summary>
	class MainMenuPulseButton : MonoBehaviour {
		public Color colorDefault = Color.white;
		public Color colorHighlight = BaseDialog.NewButtonColor;

		public MainMenuPulseButton() {

		}

		public static bool wasShownThisSession {get; private set;}
		public bool showing {get; private set;}

		public void Show() {
			// The static flag makes only the first Show in a session actually pulse.
			showing = !wasShownThisSession;
			wasShownThisSession = true;
		}

		public void Hide() {
			showing = false;
			SetTextColor(colorDefault);
		}

		void Update() {
			if (!showing) {
				return;
			}

			// quadratic pulsing between the two colors based on real time
			var rt = Mathf.Sin(Time.realtimeSinceStartup);
			// Squaring keeps the weight within 0 to 1, e.g. sin 1.0 = 0.84 gives 0.71.
			rt *= rt;

			var c = Color.Lerp(colorDefault, colorHighlight, rt);
			SetTextColor(c);
		}

		void SetTextColor(Color c) {
			UIUtil.WalkChildren(gameObject, tr => {
				var tmp = tr.GetComponent<TextMeshProUGUI>();

				if (tmp != null) {
					tmp.color = c;
				}
			});
		}
	}
}
