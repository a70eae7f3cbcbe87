/*
 * A non-pausing loading screen kept as a single static instance: MakeAndShow pushes it and
 * HideAndDestroy removes it, and each logs a warning and does nothing if the instance is already
 * in the other state. On creation it picks a quote, shows progress 0 and shows the menu
 * background; UpdateProgress rewrites the title afterwards.
 */
using Game.Util;
using MideTra.Math;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups {
    public class LoadingPopup: BasePopup {
        public static LoadingPopup instance { get; private set; }
        public static bool showing { get { return instance != null; } }
        
        public static void MakeAndShow() {
            if( instance != null ) {
                Logger.Warning("Failed to show loading popup, it already exists");
                return;
            }

            instance = new LoadingPopup();
            Game.serv.dialogs.AddPopup(instance);
        }

        public static void HideAndDestroy() {
            if( instance == null ) {
                Logger.Warning("Failed to hide loading popup, it already exists");
                return;
            }

            Game.serv.dialogs.RemovePopup(instance);
            instance = null;
        }

        public LoadingPopup() : base(false) {}
        
        public float progress { get; private set; }

        protected override GameObject CreateAndAttachGameObject() {
            return UIUtil.MakeUIPrefab(UIPrefab.LoadingPopup, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject() {
            // The quote entry is chosen through a NonRandomMock seeded with the current time.
            IRandom rand = new NonRandomMock();
            rand.Init(System.DateTime.Now);
            UIUtil.GetTextMesh(_go, "Panel/Body").text = Services.Loc.Get("hud.loadingquotes", rand);

            UpdateProgress(0f);

            MenuBackgroundUtil.ShowBackgroundImage(UIUtil.GetChild(_go, "BG Panel"));
            UIUtil.ForceRebuildTextLayoutImmediate(UIUtil.GetChild(_go, "Panel")); // in case text changes.
        }

        protected override void ReleaseGameObject() {}

        /// <summary>
        /// Writes into _go, so it works only while the popup is on the dialog stack; without a
        /// message, the title becomes the localized loading text with Loc.Percentage of progress as
        /// its percent value.
        /// </summary>
        public void UpdateProgress(float progress, string message = null) {
            this.progress = progress;
            if( message == null ) {
                message = Services.Loc.Get("hud.loading", "percent", Services.Loc.Percentage(progress));
            }
            UIUtil.GetTextMesh(_go, "Panel/Title").text = message;
        }
    }
}
