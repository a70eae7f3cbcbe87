using UnityEngine;
using UnityEngine.UI;
using Game.Services;
using Game.Util;
using Game.UI.Session;

namespace Game.UI.Popups
{
	public class TutorialsPopup: BasePopup
	{
		public TutorialsPopup()
		{
		}

		protected override GameObject CreateAndAttachGameObject ()
		{
			return UIUtil.MakeUIPrefab (UIPrefab.TutorialsPopup, UIUtil.FindCanvas ());
		}

		protected override void InitializeGameObject ()
		{
			UIUtil.GetTextMesh (_go, "Panel/Title").text = Loc.Get ("startmenu.tutorial");
			UIUtil.GetButton (_go, "Panel/Close Button").onClick.SetListener (Close);

			// Rows are matched to tutorials by index, so settings.tutorials needs at least as many
			// entries as there are child rows.
			var choices = UIUtil.GetChild (_go, "Panel/Choices").transform;
			var settings = Game.serv.tutorial.settings;
			for (int i = 0; i < choices.childCount; i++) {
				InitButton (choices.GetChild (i).gameObject, settings.tutorials [i]);
			}
		}

		private void InitButton(GameObject row, TutorialDefinition def)
		{
			UIUtil.GetButton (row, "Button").onClick.AddListener (() => {
				Start(def.id);
			});

			UIUtil.GetTextMesh (row, "Button/Text").text = Loc.Get (def.locname);
			UIUtil.GetTextMesh (row, "Text").text = Loc.Get (def.locdesc);

			// Rows for tutorials that fail the pack requirement are hidden.
			row.SetActive (def.PassesPackRequirement());
		}

		protected override void ReleaseGameObject ()
		{
		}

		private void Start(string tutorial)
		{
			// The popup closes before the tutorial starts.
			Close ();
			Game.serv.tutorial.StartTutorial (tutorial);
		}
	}
}
