using Game.Services;
using Game.UI.MouseOvers;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.UI.Popups;
using Game.Util;

using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session.GoldenAge {
    public class GoldenAgePopup : BasePopup {
        public GoldenAgePopup() {}


        protected override GameObject CreateAndAttachGameObject() {
            return UIUtil.MakeUIPrefab(UIPrefab.GoldenAgePopup, UIUtil.FindCanvas(), 0, 0);
        }


        /// <summary>
        /// The mouseover is registered here and unregistered on release; the two must stay paired.
        /// </summary>
        protected override void InitializeGameObject() {
            Game.serv.mouseovers.Register(MouseOverType.GoldenAgeButton, new GoldenAgeMouseOver());

            UIUtil.GetButton(_go, "Panel/Close Button").onClick
                .AddListener(OnClose);

            // The balance and duration are read once when the popup opens and are not refreshed.
            int cred = Game.ctx.sim.player.GetTokens(TokenType.Buzz);
            int hours = Game.ctx.sim.goldenage.GetNextAgeDurationInGameHours();
            UIUtil.GetTextMesh(_go, "Panel/Title").text = 
                Loc.Get("ui.goldenage.title");
            UIUtil.GetTextMesh(_go, "Panel/Description").text = 
                Loc.Get(
                    "ui.goldenage.description",
                    "current", Loc.FormatNumber(cred),
                    "hours", hours);
            GenerateContents();
            RefreshContents();
        }


        protected override void ReleaseGameObject() {
            UIUtil.DestroyAllChildren(UIUtil.GetChild(_go, "Panel/Rows"));
            UIUtil.GetButton(_go, "Panel/Close Button").onClick
                .RemoveAllListeners();
            Game.serv.mouseovers.Unregister(MouseOverType.GoldenAgeButton);
            
        }


        private void GenerateContents() {
            GameObject rows = UIUtil.GetChild(_go, "Panel/Rows");
            UIUtil.DestroyAllChildren(rows);
            var all = Game.serv.globals.settings.currencies.buzz.options;
            for (int i = 0, c = all.Count; i < c; ++i) {
                // Rows whose visibility requirements fail are not created at all, rather than
                // shown locked.
                if (all[i].visreqs.AllSatisfied()) {
                    GenerateRow(rows, all[i]);
                }
            }

            UIUtil.AttachSFXToAllButtons(rows);
        }


        private void GenerateRow(GameObject rows, GoldenAgeOptionList options) {
            GameObject row = UIUtil.MakeUIPrefab(UIPrefab.GoldenAgeRow, rows, 0, 0);

            UIUtil.GetTextMesh(row, "Title")
                .text = Loc.Get(options.locname);
            for (int i = 0, c = options.list.Count; i < c; ++i) {
                GenerateButton(row, options.list[i]);
            }

            // Only the child at imageindex stays active; an index outside the range hides every
            // image.
            Transform imagesParent = UIUtil.GetChild(row.gameObject, "Images").transform;
            for (int i = 0, c = imagesParent.childCount; i < c; ++i) {
                imagesParent.GetChild(i).gameObject.SetActive(
                        i == options.imageindex);
            }
        }


        private GameObject GenerateButton(GameObject row, GoldenAgeOption option) {
            GameObject entry = UIUtil.MakeUIPrefab(UIPrefab.GoldenAgeButton, row, 0, 0);
            entry.GetComponent<Button>().onClick
                .AddListener(delegate { OnEntryClick(entry); });
            var ctx = entry.AddComponent<GoldenAgeButtonContext>();
            ctx.option = option;
            return entry;
        }


        private void RefreshContents() {
            var rows = UIUtil.GetChild(_go, "Panel/Rows");
            // Iterates all row children; ones without a button context, such as the title and
            // images, are skipped in UpdateEntry.
            foreach (Transform row in rows.transform) {
                foreach (Transform entry in row) {
                    UpdateEntry(entry.gameObject);
                }
            }
        }


        private void UpdateEntry(GameObject entry) {
            GoldenAgeButtonContext ctx = entry.GetComponent<GoldenAgeButtonContext>();
            if (ctx == null) {
                return;
            }

            bool canAfford = Game.ctx.sim.goldenage.CanPay(ctx.option);
            bool satisfied = ctx.option.reqs == null || ctx.option.reqs.AllSatisfied();
            bool interactable = canAfford && satisfied;
            // Disabling the Button component blocks clicks while the object, and so its tooltip,
            // stays active.
            entry.GetComponent<Button>().enabled = interactable;
            string text = Loc.Get(ctx.option.locname);
            UIUtil.GetTextMesh(entry, "Text").text = 
                !interactable ? TextUtil.ColorifyTextMesh(text, "808080FF") : text;
            UIUtil.GetTextMesh(entry, "Icon").text = 
                !interactable ? Loc.Get("ui.icon.lock") : Loc.Get("ui.icon.buzz");
        }


        void OnClose() {
            Game.serv.dialogs.RemovePopup(this);
        }


        void OnEntryClick(GameObject entry) {
            // Hides the tooltip first, since the popup and its buttons are about to be released.
            Game.serv.mouseovers.OnMouseOut(MouseOverType.GoldenAgeButton);
            GoldenAgeButtonContext ctx = entry.GetComponent<GoldenAgeButtonContext>();
            if (ctx == null) {
                Logger.Error("Invalid entry: " + entry);
                return;
            }

            // Closes before starting the age, so the entry's ctx is read before its object is
            // destroyed.
            OnClose();
            Game.ctx.sim.goldenage.StartGoldenAge(ctx.option);
        }
    }
}
