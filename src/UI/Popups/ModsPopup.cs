/*
 * A mods dialog that lists every mod definition as a selectable slot with an enable toggle, shows
 * details for the selected slot, and lets the player delete or publish that mod. Selection is held
 * in _selectedSlot and decides which buttons appear; toggling a mod also selects it. Publishing
 * goes through the workshop provider, which first creates an item for local-only mods, and
 * progress shows in the Share Status text until the asynchronous callbacks finish. Deleting
 * rebuilds the dialog by closing it and pushing a fresh one on the next frame.
 */
using System;
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Platform;
using Game.Util;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Attached to each entry prefab; a click forwards the slot to the callback that CreateEntry
/// assigns.
/// </summary>
public class ModsPopupSlot : MonoBehaviour, IPointerClickHandler {
    public Action<ModsPopupSlot> OnSelectCallback;
    public ModID modid;
    public Image baseImage;
    public Selectable selectable;

    public void OnPointerClick(PointerEventData eventData) {
        OnSelectCallback(this);
    }
}

namespace Game.UI.Popups {
    public class ModsPopup : BasePopup {
        /// <summary>
        /// Null until a slot is clicked or toggled; Share and Delete read the mod from it.
        /// </summary>
        ModsPopupSlot _selectedSlot;

        /// <summary>
        /// TextMesh Pro sprite tags inserted as icons before the location text in the status line.
        /// </summary>
        readonly string LOCALONLY = "<sprite=127>";
        readonly string LOCALSHARED = "<sprite=127> <sprite=129> <sprite=126>";
        readonly string WORKSHOP = "<sprite=127> <sprite=128> <sprite=126>";

        public ModsPopup() {
        }

        protected override GameObject CreateAndAttachGameObject() {
            return UIUtil.MakeUIPrefab(UIPrefab.ModsPopup, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject() {
            UIUtil.GetButton(_go, "Panel/Close Button").onClick.SetListener(Close);
            UIUtil.GetButton(_go, "Panel/Options Button").onClick.SetListener(Options);

            var container = UIUtil.GetUIComp<RectTransform>(_go, "Panel/Body/Container");

            // Share and Delete start hidden, and SelectSlot shows them for each mod.
            UIUtil.GetButton(_go, "Panel/Share Button").onClick.SetListener(Share);
            UIUtil.GetChild(_go, "Panel/Share Button").SetActive(false);

            UIUtil.GetButton(_go, "Panel/Delete Button").onClick.SetListener(Delete);
            UIUtil.GetChild(_go, "Panel/Delete Button").SetActive(false);
            
            UIUtil.GetButton(_go, "Panel/Get Mods Button").onClick.SetListener(GetMoreMods);

            UIUtil.GetTextMesh(_go, "Panel/Name").text = string.Empty;
            UIUtil.GetTextMesh(_go, "Panel/Description").text = string.Empty;
            UIUtil.GetTextMesh(_go, "Panel/Status").text = string.Empty;

            var mods = Game.serv.mods.GetAllModDefinitions();
            // With no mods, an explanation row takes the place of the list.
            if( mods.Count > 0 ) {
                foreach( var mod in mods ) {
                    CreateEntry(mod, container.gameObject);
                }
            } else {
                CreateDummyEntry(container.gameObject);
            }

            // Deferred one frame so the vertical layout group has measured the new rows before its
            // preferred height is copied into the container, which the scroll view then scrolls
            // through.
            TimerUtil.RunNextFrame(() => {
                var vertgroup = container.GetComponent<VerticalLayoutGroup>();
                container.sizeDelta = new Vector2(container.sizeDelta.x, vertgroup.preferredHeight);

                UIUtil.SetScrollRectElasticity(_go, "Panel/Body");

                var go = UIUtil.GetChild(_go, "Panel/Body");
                UIUtil.ForceRebuildLayoutImmediate(go);
            });
        }

        protected override void ReleaseGameObject() {}

        void CreateDummyEntry(GameObject container) {
            var go = UIUtil.MakeUIPrefab(UIPrefab.ModsPopupExplain, container.gameObject);
            UIUtil.GetTextMesh(go, "Label").text = Loc.Get("modsdialog.notinstalled");
        }

        void CreateEntry(ModDefinition mod, GameObject container) {
            var go = UIUtil.MakeUIPrefab(UIPrefab.ModsPopupEntry, container.gameObject);
            var slot = go.GetComponent<ModsPopupSlot>();
            slot.modid = mod.modid;
            slot.OnSelectCallback = SelectSlot;

            var toggle = UIUtil.GetChild(go, "Toggle").GetComponent<Toggle>();
            toggle.isOn = Game.serv.mods.IsModEnabled(mod.modid);
            // The lambda captures this row's slot, so a toggle enables or disables that mod and
            // also selects it.
            toggle.onValueChanged.AddListener(newvalue => { OnToggle(slot, newvalue); });

            var label = UIUtil.GetTextMesh(go, "Label");
            label.text = mod.name;
        }

        void SelectSlot(ModsPopupSlot slot) {
            // Restores the previous row's image to its normal colour and hides both action buttons
            // before the new selection is shown.
            if (_selectedSlot != null) {
                UIUtil.GetChild(_go, "Panel/Share Button").SetActive(false);
                UIUtil.GetChild(_go, "Panel/Delete Button").SetActive(false);
                var img = _selectedSlot.baseImage;
                var colors = _selectedSlot.selectable.colors;
                img.color = colors.normalColor;
            }

            _selectedSlot = slot;

            ModDefinition def = null;
            if (_selectedSlot != null) {
                def = Game.serv.mods.GetModDefinition(_selectedSlot.modid);
            }

            if( def != null ) {
                // Checked in the order local-only, local-shared, workshop; for example, a mod that
                // is not local-only but is local-shared gets LOCALSHARED and the local-shared
                // label, and a mod matching none of them gets empty strings.
                var icons = !def.IsLocalOnly ? !def.IsLocalShared ? !def.IsWorkshop
                    ? string.Empty : WORKSHOP : LOCALSHARED : LOCALONLY;
                var text = !def.IsLocalOnly ? !def.IsLocalShared ? !def.IsWorkshop
                    ? string.Empty : Loc.Get("modsdialog.location.workshop") : Loc.Get("modsdialog.location.localshared") : Loc.Get("modsdialog.location.localonly");

                UIUtil.GetTextMesh(_go, "Panel/Name").text = def.name;
                UIUtil.GetTextMesh(_go, "Panel/Description").text = def.description;
                UIUtil.GetTextMesh(_go, "Panel/Status").text = Loc.Get("modsdialog.location.template", "icons", icons, "text", text);
                // Local-only mods have no workshop item yet, so the button reads share; any other
                // mod reads update.
                UIUtil.GetTextMesh(_go, "Panel/Share Button/Text").text = Loc.Get(def.IsLocalOnly ? "modsdialog.workshop.share" : "modsdialog.workshop.update");
                UIUtil.GetChild(_go, "Panel/Delete Button").SetActive(def.CanBeDeleted);
                UIUtil.GetChild(_go, "Panel/Share Button").SetActive(def.CanBeShared);

                // A new selection re-enables sharing and clears the previous share message.
                UIUtil.GetButton(_go, "Panel/Share Button").interactable = true;
                UIUtil.GetTextMesh(_go, "Panel/Share Status").text = string.Empty;
            }
        }

        void OnToggle(ModsPopupSlot slot, bool newvalue) {
            Game.serv.mods.SetModEnabled(slot.modid, newvalue);
            SelectSlot(slot);
        }

        void Options() {
            Game.serv.dialogs.AddPopup<ModsOptionsPopup>();
        }

        void Delete() {
            var def = GetSelectedModDefOrNull();
            if (def == null || !def.CanBeDeleted) {
                Logger.Error("Should not be able to delete mod " + def);
                return;
            }

            // Deletion happens only if the player confirms.
            OkCancelPopup.Show(Loc.Get("modsdialog.workshop.delete"), () => { DoDelete(def); }, null);
        }

		void DoDelete(ModDefinition def) {
			// The mod is disabled and its files deleted before it leaves the list; the dialog is
			// then closed, and a new one is pushed on the next frame so the list is rebuilt
			// without it.
			Game.serv.mods.SetModEnabled(def.modid, false);
			var localfs = Game.serv.mods.localLoader.handler as LocalFilesystemModsProvider;
			var success = localfs.DeleteModPermanently(def);
			if (!success) {
				UIUtil.GetTextMesh(_go, "Panel/Status").text = "ERROR!";
				return;
			}
			Game.serv.mods.RemoveFromModsList(def.modid);

			Game.serv.dialogs.RemovePopup(this);
			TimerUtil.RunNextFrame(() => {
				Game.serv.dialogs.AddPopup(new ModsPopup());
			});
		}

        void GetMoreMods() {
            SteamFriends.ActivateGameOverlayToWebPage(PlatformSteamUtils.MakeOverlayLinkForGameWorkshopPage());
        }

        ModDefinition GetSelectedModDefOrNull() {
            return _selectedSlot == null ? null : Game.serv.mods.GetModDefinition(_selectedSlot.modid);
        }

        void Share() {
            var def = GetSelectedModDefOrNull();
            if (def == null || !def.CanBeShared) {
                Logger.Error("Should not be able to share at this moment...");
                return;
            }

            // Sharing needs the workshop loader's handler to be a SteamModsProvider; otherwise it
            // logs an error and stops.
            var workshop = Game.serv.mods.workshopLoader.handler as SteamModsProvider;
            if (workshop == null) {
                Logger.Error("Failed to load workshop...");
                return;
            }

            // A local-only mod first gets a new workshop item, whose published file id is stored
            // on the definition as workshopid, and then uploads; other mods upload straight away.
            if (def.IsLocalOnly) {
                UpdateShareProgress(null, Loc.Get("modsdialog.workshop.creating"));
                workshop.CreateNewItem((result, failed, message) => {
                    if (failed) {
                        UpdateShareProgress(true, message);
                    } else {
                        def.workshopid = result.m_nPublishedFileId.m_PublishedFileId.ToString();
                        DoUpload(workshop, def);
                    }
                });
            } else {
                DoUpload(workshop, def);
            }
        }

        void DoUpload(SteamModsProvider workshop, ModDefinition def) {
            UpdateShareProgress(null, Loc.Get("modsdialog.workshop.uploading"));
            workshop.UploadItem(def, (failure, message) => {
                UpdateShareProgress(failure, message);
                if (!failure) {
                    OnUploadSuccess(def);
                }
            });
        }

        /// <summary>
        /// A null failure means work is still running, which disables the Share button; true or
        /// false means it has finished and enables the button again. Callbacks that arrive after
        /// the popup was popped are ignored because _go no longer exists.
        /// </summary>
        void UpdateShareProgress(bool? failure, string message) {
            if (!showing) {
                return;
            }
            UIUtil.GetButton(_go, "Panel/Share Button").interactable = failure.HasValue;
            UIUtil.GetTextMesh(_go, "Panel/Share Status").text = message;
        }

        /// <summary>
        /// Saves the definition locally so that data set during publishing, such as a new
        /// workshopid, is kept, then reselects the slot to refresh the details and buttons.
        /// </summary>
        void OnUploadSuccess(ModDefinition def) {
            if( def != null ) {
                var localfs = Game.serv.mods.localLoader.handler as LocalFilesystemModsProvider;
                localfs.SaveModDefinition(def);
            } else {
                Logger.Error("Mod definition disappeared after saving...?");
            }

            if (_selectedSlot != null) {
                SelectSlot(_selectedSlot);
            }
        }
    }
}
