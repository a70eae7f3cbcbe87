using UnityEngine; // GameObject
using UnityEngine.UI; // Button
using TMPro; // TextMeshProUGUI
using Game.Util;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Game.UI.Session.MoveIns
{
    /// <summary>
    /// Dialog for advertising one vacant space: lists the visible move-in entries for the space's
    /// type and size, and lets the player start an ad or pick from the finished ad's applicants.
    /// </summary>
    public class MoveInAdDialog : global::Game.UI.Session.InfoDialogs.EntityInfoDialog
    {
        /// <summary>
        /// Shared static scratch list, cleared before and after each refresh so no entries are kept
        /// between refreshes or dialogs.
        /// </summary>
        private static List<MoveInsEntry> tmp_moveins = new List<MoveInsEntry>(64);

        public MoveInAdDialog() : base(true, false)
        {
        }

        protected override GameObject CreateGameObject()
        {
            // Root is attached to canvas, due to dynamic sorting
            return UIUtil.MakeUIPrefab(UIPrefab.MoveInsAdDialog, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            // Registered here and removed in ReleaseGameObject; entries grey out or enable by
            // affordability, so they must redraw when cash changes.
            Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
            UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
            UIUtil.SetScrollRectElasticity(_go, "Scroll View");
            UIUtil.GetChild(_go, "Scroll View/Scrollbar").SetActive(false);

            // Only one mouseover handler per type can be live, so it is unregistered again when
            // the game object is released.
            Game.serv.mouseovers.Register(global::Game.UI.MouseOvers.MouseOverType.MoveInsAdEntry, new MoveInAdMouseOver());

            RefreshContents();
        }

        protected override void ReleaseGameObject()
        {
            Game.serv.mouseovers.Unregister(global::Game.UI.MouseOvers.MouseOverType.MoveInsAdEntry);
            UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
            Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
        }

        public override void OnShow()
        {
            base.OnShow();
            Game.ctx.hud.newbuild.ctrl.SetActiveSubribbon(null);
        }

        /// <summary>
        /// Cash events can arrive while the dialog is hidden; redraw only while it is on screen.
        /// </summary>
        void OnCashChange(Money before, Money after)
        {
            if(showing)
                RefreshContents();
        }

        protected override void RefreshContents()
        {
            Entity entity = GetEntity();
            MoveInsDefinition def = Game.ctx.sim.moveins.FindDefinitionGivenSpaceTypeAndSize(entity);
            // The list may be null when no definition matches; that case yields zero entries, not
            // an error.
            List<MoveInsEntry> entries = Game.ctx.sim.moveins.FindMoveInsEntryList(def);

            GameObject entry_container = UIUtil.GetChild(_go, "Scroll View/Contents");

            tmp_moveins.Clear();
            if(entries != null)
            {
                var visible = entries.Where(entry => entry.IsEntryVisible());
                tmp_moveins.AddRange(visible);
            }
            int num = tmp_moveins.Count;
            // Entry objects are reused by child index, so the i-th child always shows the i-th
            // visible entry and the click context is rewritten every refresh.
            UIUtil.EnsureEntryCount(entry_container, num, MakeEntry);
            for(int i = 0; i < num; i++)
            {
                MoveInsEntry entry = tmp_moveins[i];
                GameObject go = entry_container.transform.GetChild(i).gameObject;
                var context = go.GetComponent<AdEntryContext>();
                context.entryid = entry.id;
                UpdateEntry(go, entry);
            }
            tmp_moveins.Clear();

            UIUtil.GetChild(_go, "Scroll View").SetActive(true);

            UIUtil.GetTextMesh(_go, "Title").text = Loc.Get(
                "ui.moveins.adtitle",
                "name", Loc.Get(entity.config.unit.locname)
            );

            UIUtil.RepositionScrolledContainerEntries(entry_container, false, 0, 0);
            UIUtil.ShowOrHideScrollbar(entry_container, UIUtil.GetChild(_go, "Scroll View/Scrollbar"));

            // A space that no definition matches leaves the images as they are.
            if (def != null) UpdateImages(def);
        }

        private void UpdateImages(MoveInsDefinition def)
        {
            GameObject images = UIUtil.GetChild(_go, "Images");
            // Every image is hidden first so that exactly one stays active after the switch.
            UIUtil.WalkChildren(images, tr => tr.gameObject.SetActive(false), recursive: false);
            switch(def.type) {
                case EmptySpaceType.Retail:
                    UIUtil.GetChild(images, "Retail").SetActive(true);
                    break;
                case EmptySpaceType.Restaurant:
                    UIUtil.GetChild(images, "Restaurant").SetActive(true);
                    break;
                case EmptySpaceType.Office:
                    UIUtil.GetChild(images, "Office").SetActive(true);
                    break;
                // Any other space type still shows the office picture so the panel is never blank.
                default:
                    Logger.Warning($"Unexpected empty space type: {def.type}");
                    UIUtil.GetChild(images, "Office").SetActive(true);
                    break;
            }
        }

        private GameObject MakeEntry()
        {
            GameObject go = UIUtil.MakeUIPrefab(UIPrefab.MoveInsAdEntry);
            AdEntryContext ctx = go.AddComponent<AdEntryContext>();
            // The closure captures the context component, not an entry, so a reused button always
            // acts on whatever entryid was last written to it.
            go.GetComponent<Button>().onClick.AddListener(() => OnEntryClick(ctx));
            return go;
        }

        private void UpdateEntry(GameObject go, MoveInsEntry entry)
        {
            MoveInsManager moveins = Game.ctx.sim.moveins;
            MoveInsEntryStatus status = moveins.FindSavedStatus(entry.id);
            UIUtil.GetTextMesh(go, "Header").text = Loc.Get(entry.locname);

            // Checked in this order: a finished ad wins over an ad in progress, and only an entry
            // with neither can start a new ad.
            if(status.IsFinishedAdvertising)
            {
                // show list of tenants, or failure message, or indicate insufficient funds
                UpdateTenantsAvailable(go, entry, status);
            }
            else if(status.IsAdvertising)
            {
                UpdateWaitingForAd(go, entry, status);
            }
            else // not answered candidates nor adverisicng
            {
                // enable button to start advertising, if can start
                UpdateMaybeStartAdvertising(go, entry, status);
            }
        }

        private void SetTextOrHide(GameObject go, string text = null)
        {
            if(text == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);
                go.GetComponent<TextMeshProUGUI>().text = text;
            }
        }

        private void SetLabels(GameObject go, string textnarrow, string textwide, bool showpaper = false)
        {
            SetTextOrHide(UIUtil.GetChild(go, "TextNarrow"), textnarrow);
            SetTextOrHide(UIUtil.GetChild(go, "TextWide"), textwide);
            UIUtil.GetChild(go, "Newspaper").SetActive(showpaper);
        }

        private void UpdateTenantsAvailable(GameObject go, MoveInsEntry entry, MoveInsEntryStatus status)
        {
            MoveInsManager moveins = Game.ctx.sim.moveins;
            MoveInsManager.CanStartAdvertisingResult can = moveins.CanStartAdvertising(entry.id);
            // Ad finished but no applicant: the button stays clickable to run the ad again unless
            // requirements fail or, with zero candidates, the player cannot afford it.
            bool failedcriteria = can == MoveInsManager.CanStartAdvertisingResult.FailedRequirements;
            bool failedfunds = can == MoveInsManager.CanStartAdvertisingResult.FailedCannotAfford;

            bool interactable;
            if(failedcriteria)
            {
                string text = Loc.Get("ui.moveins.adentry.fail");
                // Grey is a forced colour tag on the label, not a disabled style; the button state
                // is set separately below.
                text = TextUtil.ColorifyTextMesh(text, "B0B0B0FF", force: true);
                SetLabels(go, Loc.Get("ui.icon.cross"), text);
                interactable = false;
            }
            else if(status.candidates.Count == 0)
            {
                Money cost = (Money)entry.cost.Evaluate();

                string text = Loc.Get(
                    "ui.moveins.adentry.cash",
                    "cost", Loc.Money(cost)
                );

                if(failedfunds)
                {
                    text = TextUtil.ColorifyTextMesh(text, "B0B0B0FF", force: true);
                }
                SetLabels(go, Loc.Get("ui.icon.cross"), text);
                interactable = !failedfunds;
            }
            else // something available!
            {
                // Shows the count in the narrow label and the pluralized sentence in the wide one,
                // e.g. 3 applicants gives "3" beside the "ready" text.
                string pluralized = Loc.GetPluralized("ui.moveins.adentry.ready", status.candidates.Count, "num", status.candidates.Count);
                SetLabels(go, status.candidates.Count.ToString(), pluralized);
                interactable = true;
            }
            // Toggling the Button component (not the GameObject) keeps the row visible while
            // blocking clicks.
            go.GetComponent<UnityEngine.UI.Button>().enabled = interactable;
        }

        private void UpdateWaitingForAd(GameObject go, MoveInsEntry entry, MoveInsEntryStatus status)
        {
            // The sim seconds left are divided by SIM_SECONDS_PER_CALENDAR_MINUTE before
            // formatting as minutes.
            float seconds = status.AdvertisingSecondsLeft();
            float minutes = seconds / GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
            // Clicks are blocked while an ad runs; OnEntryClick only logs a warning if one still
            // gets through.
            go.GetComponent<Button>().enabled = false;
            string text = Loc.Get(
                "ui.moveins.adentry.hasad",
                "time", Loc.TimeSpanMinutes(minutes)
            );
            SetLabels(go, null, text, true);
        }

        private void UpdateMaybeStartAdvertising(GameObject go, MoveInsEntry entry, MoveInsEntryStatus status)
        {
            Money cost = (Money)entry.cost.Evaluate();
            string cost_string = Loc.Money(cost);
            MoveInsManager moveins = Game.ctx.sim.moveins;
            bool interactable = moveins.CanStartAdvertising(entry.id) == MoveInsManager.CanStartAdvertisingResult.Success;
            go.GetComponent<Button>().enabled = interactable;
            if(interactable)
            {
                string text = Loc.Get(
                    "ui.moveins.adentry.canad",
                    "cost", cost_string
                );
                SetLabels(go, null, text, true);
            }
            else // grey out cost
            {
                // Same text as the enabled case, only greyed, so the player still sees what the ad
                // would cost.
                string text = Loc.Get(
                    "ui.moveins.adentry.canad",
                    "cost", cost_string
                );
                text = TextUtil.ColorifyTextMesh(text, "B0B0B0FF", force: true);
                SetLabels(go, null, text, true);
            }
        }

        private void OnEntryClick(AdEntryContext ctx)
        {
            MoveInsManager moveins = Game.ctx.sim.moveins;
            MoveInsEntryStatus status = moveins.FindSavedStatus(ctx.entryid);
            // Status is read again at click time rather than trusting what was shown, since it may
            // have changed since the last refresh.
            if(status.IsFinishedAdvertising)
            {
                // someone was selected!
                Game.serv.mouseovers.OnMouseOut(global::Game.UI.MouseOvers.MouseOverType.MoveInsAdEntry);
                Entity owner = GetEntity();
                moveins.OnAdSelected(owner, ctx.entryid);
            }
            else if(status.IsAdvertising)
            {
                // shouldn't ever be enabled anyway
                Logger.Warning("Unexpected movein button press while advertising in progress");
            }
            else
            {
                Entity owner = GetEntity();
                moveins.StartAdvertising(ctx.entryid, owner);
                // Redraw at once so the entry switches to the waiting state without waiting for a
                // cash event.
                RefreshContents();
            }
        }

        /// <summary>
        /// Per-row component holding the move-in entry id; the tooltip reads it from the hovered
        /// object.
        /// </summary>
        public class AdEntryContext : MonoBehaviour
        {
            public string entryid;
        }
    }
}
