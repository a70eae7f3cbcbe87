/*
 * Shows a tutorial text box at one of three screen placements, with an optional continue button
 * and an optional character drawing. The button tells the tutorial service to hide the info. Its
 * click listener is added on initialize only when the button is shown, and removed on release.
 */
using Game.Services;
using Game.UI.Popups;
using Game.Util;

namespace Game.UI.Session.Tutorial {
	public class TutorialInfoDialog : BaseDialog {
		public enum Type {
			TopRight,
			TopCenter,
			MiddleCenter,
		}

		Type _type;
		string _lockey;
		bool _showButton;
		int _character;

		public TutorialInfoDialog(Type type, string lockey, bool showButton, int character) : base(true) {
			this._type = type;
			this._lockey = lockey;
			this._showButton = showButton;
			this._character = character;
		}

		protected override UnityEngine.GameObject CreateGameObject() {
			UIPrefab prefab;
			switch (_type) {
			case Type.TopCenter: prefab = UIPrefab.TutorialTopCenterInfo; break;
			case Type.TopRight: prefab = UIPrefab.TutorialTopRightInfo; break;
			case Type.MiddleCenter: prefab = UIPrefab.TutorialMiddleCenterInfo; break;
			// Any other value logs an error and falls back to the top-right layout.
			default:
				Logger.Error("Unknown tutorial dialog type: " + _type);
				prefab = UIPrefab.TutorialTopRightInfo;
				break;
			}

			return UIUtil.MakeUIPrefab(prefab, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			UIUtil.GetTextMesh(_go, "Text").text = Loc.Get(this._lockey);
			
			if (_showButton) {
				UIUtil.GetTextMesh(_go, "Button/Text").text = Loc.Get("button.continue");
				UIUtil.GetButton(_go, "Button").onClick.AddListener(OnButtonClick);
			}
			UIUtil.GetChild(_go, "Button").SetActive(_showButton);

			// character drawings
			var panel = UIUtil.GetChild(_go, "Panel");
			var images = UIUtil.GetChild(panel, "Images");
			// The panel is visible only for a character above zero; a negative character also
			// skips the image setup below.
			panel.SetActive(_character > 0);

			if (_character >= 0) {
				UIUtil.WalkChildren(images, x => x.gameObject.SetActive(false), false);
				// Out-of-range indices clamp to the last image; e.g. character 7 with 4 images
				// shows image 3, plus image 0, which is always turned on here.
				_character = MathUtil.Clamp(_character, 0, images.transform.childCount - 1);
				images.transform.GetChild(_character).gameObject.SetActive(true);
				images.transform.GetChild(0).gameObject.SetActive(true); // question mark
			}
		}

		protected override void ReleaseGameObject() {
			UIUtil.GetButton(_go, "Button").onClick.RemoveAllListeners();
		}

		void OnButtonClick() {
			serv.tutorial.HideInfo();
		}
	}
}
