using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Input;
using Game.Util;

namespace Game.UI.Popups
{
	/// <summary>
	/// Popup used for both saving and loading; the operation passed in picks the title, the main
	/// button's handler and whether a new-save slot and screenshot are made.
	/// </summary>
	public class SaveLoadPopup: BasePopup, IKeyboardHandler
	{
		private BasicKeyboardHandler _keyhandler;
		private LoadSaveOperation _operation;
		private string _selectedSaveId;
		private SaveSlot _selectedSlot;
		
		private Button _saveLoadButton;
		private Button _deleteButton;

		private RectTransform _previewMask;
		private RawImage _previewImage;

		private Toggle _uploadToggle;
		private Texture2D _gameBeingSavedScreenie;

		public SaveLoadPopup(LoadSaveOperation operation)
		{
			_operation = operation;
		}

		protected override bool _dontHide
		{
			get { return true; }
		}

		public KeyboardHandler GetKeyHandler()
		{
			return _keyhandler;
		}

		public bool IsSaveOperation
		{
			get { return _operation == LoadSaveOperation.Save; }
		}

		protected override GameObject CreateAndAttachGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.LoadSave, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject()
		{
			UIUtil.GetTextMesh (_go, "Panel/Title").text = Loc.Get (IsSaveOperation ? "saveload.title.save" : "saveload.title.load");
			UIUtil.GetButton (_go, "Panel/Back Button").onClick.AddListener (Game.serv.dialogs.RemoveTopPopup);
			UIUtil.GetTextMesh (_go, "Panel/Back Button/Text").text = Loc.Get("button.back");

			_deleteButton = UIUtil.GetButton (_go, "Panel/Delete Button");
			_deleteButton.interactable = false;
			_deleteButton.onClick.AddListener (OnDelete);
			UIUtil.GetButtonTextMesh(_deleteButton).text = Loc.Get("button.delete");

			_saveLoadButton = UIUtil.GetButton (_go, "Panel/Load Save Button");
			_saveLoadButton.interactable = false;
			if (_operation == LoadSaveOperation.Load) {
				UIUtil.GetButtonText(_saveLoadButton).text = Loc.Get("button.load");
				_saveLoadButton.onClick.AddListener (OnLoad);
			} else {
				UIUtil.GetButtonText(_saveLoadButton).text = Loc.Get("button.save");
				_saveLoadButton.onClick.AddListener (OnSave);
			}

			_previewMask = UIUtil.GetUIComp<RectTransform> (_go, "Panel/Preview Window");
			_previewImage = UIUtil.GetUIComp<RawImage> (_go, "Panel/Preview Window/Image");
			PreviewImageUtils.HidePreview (_previewImage, false);

			UIUtil.GetTextMesh (_go, "Panel/Preview Window/Legend/Text").text = Loc.Get("saveload.preview.legend");
			UIUtil.GetChild (_go, "Panel/Preview Window/Legend").SetActive (false);

			_uploadToggle = UIUtil.GetUIComp<Toggle> (_go, "Panel/Upload Toggle");
			UIUtil.GetTextMesh (_go, "Panel/Upload Toggle/Label").text = Loc.Get("saveload.upload.toggle");
			_uploadToggle.gameObject.SetActive (IsSaveOperation && Game.serv.platform.screenshot.CanShareScreenshot ());

			UIUtil.SetScrollRectElasticity (_go, "Panel/Body");

			var savesList = UIUtil.GetUIComp<RectTransform> (_go, "Panel/Body/Saves List");

			// Newest saves first, so the most recent file sits at the top (below the new-save slot
			// when saving).
			var fileInfos = Game.serv.saveload.GetSaveFiles ().OrderByDescending (file => file.LastWriteTime).ToArray();

			if (IsSaveOperation) {
				AddNewSaveSlot (_saveLoadButton, savesList);
				// A 0x0 texture is only a placeholder; LoadImage resizes it to the decoded
				// screenshot's dimensions.
				_gameBeingSavedScreenie = new Texture2D (0, 0);
				// The screenshot is taken when the popup opens, so it shows the game as it was
				// before this dialog covered it.
				_gameBeingSavedScreenie.LoadImage (Game.serv.camera.TakeScreenshotForSavefile (400, 400));
			}

			foreach (var file in fileInfos) {
				var instance = UIUtil.MakeUIPrefab (UIPrefab.SaveSlot, savesList.gameObject);
				var saveSlot = instance.GetComponent<SaveSlot> ();
				saveSlot.saveId = Path.GetFileNameWithoutExtension (file.Name);
				// Each slot captures its own saveSlot local, so selecting one marks that slot and
				// its file name as current.
				saveSlot.OnSelectCallback = saveId => {
					DeselectCurrentSlot ();
					_selectedSaveId = saveId;
					_selectedSlot = saveSlot;
					SelectCurrentSlot ();
				};
				var text = UIUtil.GetTextMesh (instance, "Text");
				text.text = Path.GetFileNameWithoutExtension (file.Name) + "\n" + file.LastWriteTime;
			}
		}

		public override void OnActivated ()
		{
			base.OnActivated ();

			List<KeyInput> keyinputs = new List<KeyInput> {
				new KeyInput (KeyCode.Escape, () => Game.serv.dialogs.RemoveTopPopup (), KeyInput.PressType.Pressed)
			};

			_keyhandler = new BasicKeyboardHandler (
				KeyboardHandler.Priority.HighestModalDialog,
				keyinputs,
				KeyboardHandler.Fallthrough.Never);

			// The popup itself is pushed as the handler; GetKeyHandler returns the handler built
			// just above, so it must exist before the push.
			Game.serv.keyboard.PushHandler (this);
		}

		public override void OnDeactivated ()
		{
			Game.serv.keyboard.RemoveHandler (this);
			// Removed before being cleared so the keyboard service never holds a handler that is
			// null.
			_keyhandler.Reset ();
			_keyhandler = null;

			base.OnDeactivated ();
		}

		protected override void ReleaseGameObject ()
		{
			// The screenshot texture is owned by this popup and is destroyed here, since Unity
			// does not free textures made with new Texture2D.
			if (_previewImage != null && _previewImage.texture != _gameBeingSavedScreenie) {
				PreviewImageUtils.HidePreview (_previewImage, true);
			}
			if (_gameBeingSavedScreenie != null) {
				GameObject.Destroy (_gameBeingSavedScreenie);
				_gameBeingSavedScreenie = null;
			}
		}

		private void AddNewSaveSlot(Button saveLoad, RectTransform savesList)
		{
			var instance = UIUtil.MakeUIPrefab (UIPrefab.NewSaveSlot, savesList.gameObject);

			var scenario = Game.ctx.scenario;
			var defaultText = scenario.bldgname;

			UIUtil.GetTextMesh (instance, "Title").text = Loc.Get("saveload.savetitle");
			var inputField = UIUtil.GetChild (instance, "Text/InputField").GetComponent<InputField> ();
			inputField.text = defaultText;

			var rootSaveSlot = instance.GetComponent<SaveSlot> ();
			var inputFieldSlot = UIUtil.GetUIComp<SaveSlot> (instance, "Text/InputField");
			// Shared by the slot root and its input field so clicking either selects the new-save
			// slot; a null save id marks "new save" for GetSelectedSaveId and SelectCurrentSlot.
			Action<string> callback = selectedSave => {
				DeselectCurrentSlot ();
				_selectedSaveId = null;
				_selectedSlot = rootSaveSlot;
				SelectCurrentSlot ();
			};

			rootSaveSlot.OnSelectCallback = callback;
			inputFieldSlot.OnSelectCallback = callback;
		}

		/// <summary>
		/// Returns the chosen existing save, otherwise the typed name, falling back to the
		/// localized placeholder when the field is empty.
		/// </summary>
		private string GetSelectedSaveId()
		{
			if(_selectedSaveId != null) {
				return _selectedSaveId;
			}

			var inputField = _selectedSlot.GetComponentInChildren<InputField>();
			var id = inputField.text;
			if (id == null || id == string.Empty) {
				return Loc.Get ("saveload.placeholder");
			}
			return id;
		}

		private void OnDelete()
		{
			OkCancelPopup.Show (Loc.Get ("saveload.delete", "name", _selectedSaveId), () => {
				Game.serv.saveload.DeleteGame (_selectedSaveId);
				var op = _operation;
				// The popup is closed and reopened a frame later so the list is rebuilt without
				// the deleted file; the operation is copied first so the new popup keeps the same
				// mode.
				TimerUtil.RunNextFrame (() => {
					Game.serv.dialogs.RemovePopup (this);
					Game.serv.dialogs.AddPopup (new SaveLoadPopup (op));
				});
			}, null);
		}

		private void OnSave()
		{
			var id = GetSelectedSaveId ();
			// Overwriting an existing save needs confirmation; a new name saves at once.
			if(Game.serv.saveload.GameExists(id)) {
				OkCancelPopup.Show (
					Loc.Get("saveload.overwrite"),
					() => ReallySave(id),
					null);
			}
			else {
				ReallySave (id);
			}
		}

		private void ReallySave(string id)
		{
			var saveFile = Game.ctx.CreateSaveFile(id);
			var bytes = _gameBeingSavedScreenie.EncodeToPNG ();
			Game.serv.saveload.SaveGame (saveFile, bytes);
			// The optional share screenshot is taken a frame after the popup is removed.
			TimerUtil.RunNextFrame (() => {
				Game.serv.dialogs.RemovePopup (this);
				if (_uploadToggle.gameObject.activeSelf && _uploadToggle.isOn) {
					Game.serv.platform.screenshot.TakeAndShareScreenshot (true);
				}
			});
		}

		private void OnLoad()
		{
			Game.serv.dialogs.RemoveTopPopup ();
			Game.serv.screens.Push (new Screens.GSLoadGame (_selectedSaveId));
		}

		private void DeselectCurrentSlot()
		{
			// Uses Unity's object truth test, so a destroyed or unset slot is skipped.
			if (_selectedSlot) {
				_selectedSlot.baseImage.color = _selectedSlot.selectable.colors.normalColor;
			}
		}

		private void SelectCurrentSlot()
		{
			_saveLoadButton.interactable = true;
			_deleteButton.interactable = (_selectedSaveId != null);

			bool selectedExistingGame = (_selectedSaveId != null);
			// Existing saves show their stored screenshot; the new-save slot shows the screenshot
			// taken on open.
			Texture2D texture = selectedExistingGame ? Game.serv.saveload.LoadScreenshot (_selectedSaveId) : _gameBeingSavedScreenie;
			// A loaded screenshot shown before is destroyed; the popup's own screenshot is kept.
			if (_previewImage.texture != _gameBeingSavedScreenie) {
				PreviewImageUtils.HidePreview (_previewImage, true);
			}
			if (texture != null) {
				PreviewImageUtils.ShowPreview (texture, _previewImage, _previewMask);
			} else {
				// Passing false keeps the texture previously shown in the preview.
				PreviewImageUtils.HidePreview (_previewImage, false);
			}
		}
	}

	/// <summary>
	/// Shared by the save/load and scenario popups to show or hide a preview texture inside a mask.
	/// </summary>
	public static class PreviewImageUtils
	{
		/// <summary>
		/// Hides by making the image fully transparent and dropping its texture; deleteOldTexture
		/// also destroys that texture.
		/// </summary>
		public static void HidePreview(RawImage preview, bool deleteOldTexture)
		{
			var tex = preview.texture;
			preview.color = new Color (0f, 0f, 0f, 0f);
			preview.texture = null;
			if(deleteOldTexture && tex != null) {
				GameObject.Destroy (tex);
			}
		}

		public static void ShowPreview(Texture2D texture, RawImage preview, RectTransform mask)
		{
			preview.color = Color.white;
			preview.texture = texture;

			float width = texture.width;
			float height = texture.height;

			var scaleX = mask.rect.width / width;
			var scaleY = mask.rect.height / height;
			// Takes the larger scale so the image covers the mask in both directions and the mask
			// crops the overflow; e.g. a 400x400 mask and an 800x400 image give scale 1, so the
			// image is 800x400.
			var scale = scaleX > scaleY ? scaleX : scaleY;

			var rect = preview.GetComponent<RectTransform> ();
			rect.sizeDelta = new Vector2 (width * scale, height * scale);
		}
	}
}
