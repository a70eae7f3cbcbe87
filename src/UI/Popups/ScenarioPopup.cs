using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MideTra.Utils;
using Game.Services;
using Game.Util;
using Game.UI.Session;

namespace Game.UI.Popups
{
	public class ScenarioPopup: BasePopup
	{
		private ScenarioSlot _selected;
		private Button _loadButton;
		private RectTransform _previewMask;
		private RawImage _previewImage;

		/// <summary>
		/// Passes false to the base popup constructor.
		/// </summary>
		public ScenarioPopup():base(false)
		{
		}

		protected override GameObject CreateAndAttachGameObject ()
		{
			return UIUtil.MakeUIPrefab (UIPrefab.ScenarioPopup, UIUtil.FindCanvas ());
		}

		protected override void InitializeGameObject ()
		{
			UIUtil.GetTextMesh (_go, "Panel/Title").text = Loc.Get ("scenario.pick.title");
			UIUtil.GetButton (_go, "Panel/Back Button").onClick.AddListener (Game.serv.dialogs.RemoveTopPopup);
			UIUtil.GetTextMesh (_go, "Panel/Back Button/Text").text = Loc.Get("button.back");

			_loadButton = UIUtil.GetButton (_go, "Panel/Load Button");
			_loadButton.interactable = false;
			UIUtil.GetButtonText(_loadButton).text = Loc.Get("button.load");
			_loadButton.onClick.AddListener (OnLoad);

			var savesList = UIUtil.GetUIComp<RectTransform> (_go, "Panel/Body/Saves List");

			// The "from scratch" toggle appears only in editor mode; OnLoad reads it.
			UIUtil.GetChild (_go, "Panel/Toggle").SetActive( Game.settings.isEditor );

			var list = Game.serv.scenarios.MakeSortedScenarioList ();
			foreach (var def in list) {
				// Scenarios whose visibility requirements are unmet are left out of the list; a
				// null requirement set counts as met.
				var visible = def.visreqs == null || def.visreqs.AllSatisfied ();
				if (visible) {
					MakeEntry (savesList.gameObject, def);
				}
			}

			_previewMask = UIUtil.GetUIComp<RectTransform> (_go, "Panel/Preview Window");
			_previewImage = UIUtil.GetUIComp<RawImage> (_go, "Panel/Preview Window/Image");
			PreviewImageUtils.HidePreview (_previewImage, false);

			// Waits one frame so the layout group has measured its entries before the list height
			// is set and the scroll views are rebuilt.
			TimerUtil.RunNextFrame (() => {
				var layout = savesList.GetComponent<VerticalLayoutGroup>();
				savesList.sizeDelta = new Vector2(savesList.sizeDelta.x, layout.preferredHeight);
				UIUtil.SetScrollRectElasticity(_go, "Panel/Body");
				UIUtil.ForceRebuildLayoutImmediate(UIUtil.GetChild(_go, "Panel/Body"));
				UIUtil.SetScrollRectElasticity(_go, "Panel/Description Body");
				UIUtil.ForceRebuildTextLayoutImmediate(UIUtil.GetChild(_go, "Panel/Description Body"));
			});
		}

		protected override void ReleaseGameObject ()
		{
			_selected = null;
			_loadButton = null;
			_previewImage = null;
			_previewMask = null;
		}

		// ================================================================================

		private GameObject MakeEntry(GameObject container, ScenarioDefinition def)
		{
			var instance = UIUtil.MakeUIPrefab (UIPrefab.ScenarioEntry, container);
			var slot = instance.GetComponent<ScenarioSlot> ();
			slot.def = def;
			slot.OnSelectCallback = SelectSlot;

			var title = Loc.Get (def.locname);
			if(!CanScenarioBeStarted(def)) {
				// Scenarios that cannot be started are still listed, but with greyed titles.
				title = TextUtil.ColorifyTextMesh (title, "808080FF");
			}

			UIUtil.GetTextMesh (instance, "Text").text = title;

			var medals = UIUtil.GetChild (instance, "Medals").transform;
			var medalDefs = Game.serv.scenarios.GetMedalDefinitions (def.id);
			// Three medal icons are always updated; slots without a medal definition or without an
			// achieved medal stay hidden.
			for (int i = 0; i <= 2; i++) {
				var medal = medalDefs != null && i < medalDefs.Count ? medalDefs [i] : null;
				var achieved = medal != null && Game.serv.scenarios.GetGlobalMedalAchieved (medal);
				medals.GetChild (i).gameObject.SetActive (achieved);
			}

			return instance;
		}

		private bool CanScenarioBeStarted(ScenarioDefinition def)
		{
			return def.reqs == null || def.reqs.AllSatisfied();
		}

		private void OnLoad()
		{
			var fromScratch = UIUtil.GetChild (_go, "Panel/Toggle").GetComponent<Toggle>().isOn;
			// The scenario id is read before the popup is removed.
			var file = _selected.def.id;
			Game.serv.dialogs.RemoveTopPopup ();
			if (fromScratch) {
				Game.serv.scenarios.StartScenarioFromScratch (file);
			} else {
				Game.serv.scenarios.StartScenarioFromFile (file);
			}
		}

		private void SelectSlot(ScenarioSlot slot)
		{
			// Resets the previous slot's highlight to its normal color.
			if (_selected != null) {
				_selected.baseImage.color = _selected.selectable.colors.normalColor;
			}

			_selected = slot;

			var canStart = CanScenarioBeStarted (_selected.def);
			// Locked scenarios can be selected to read their requirements but not loaded.
			_loadButton.interactable = canStart;

			// ----------------------------------------
			// Preview window
			// ----------------------------------------

			var sb = StringBuilderPool.Instance.Allocate ();
			sb.AppendLine (Loc.Get(_selected.def.locname));

			if(_selected.def.reqs != null) {
				FeedbackUtil.AppendRequirementsFeedback (sb, _selected.def.reqs, true, null);
			}

			sb.AppendLine ();
			sb.AppendLine (Loc.Get (_selected.def.locdesc));
			
			// ProduceValueAndFree returns the pooled builder, so sb must not be used afterwards.
			UIUtil.GetTextMesh (_go, "Panel/Description Body/Container/Description").text = StringBuilderPool.Instance.ProduceValueAndFree (sb);
			// Scrolls the description back to the top for each new selection.
			UIUtil.GetChild (_go, "Panel/Description Scrollbar").GetComponent<Scrollbar> ().value = 1f;

			SteamingAssetsUtil.Load (_selected.def.filename, ResourceType.PngFile, (byte[] bytes) => {
				if (bytes != null) {
					var texture = new Texture2D (0, 0);
					texture.LoadImage (bytes);
					PreviewImageUtils.ShowPreview (texture, _previewImage, _previewMask);
				} else {
					// Passing true destroys the texture of an earlier selection.
					PreviewImageUtils.HidePreview (_previewImage, true);
				}
			});
		}
	}
}
