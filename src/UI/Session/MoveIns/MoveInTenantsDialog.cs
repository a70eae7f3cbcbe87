using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.Util;
using TextUtil = Game.Util.TextUtil;

namespace Game.UI.Session.MoveIns
{
    // dialog for viewing tenants who want to move in
    public class MoveInTenantsDialog : InfoDialogs.EntityInfoDialog
    {
        protected string _entryid;
        protected bool _instant;

        public MoveInTenantsDialog() : base(true, false) {
        }

        protected override GameObject CreateGameObject()
        {
            // _instant must be set before the base class creates the object, which is why Show(e,
            // entryid, instant) assigns it before calling Show(e); the prefab cannot change
            // afterwards.
            var which = _instant ? UIPrefab.MoveInsTenantsDialogResidential : UIPrefab.MoveInsTenantsDialog;
            return UIUtil.MakeUIPrefab(which, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            // Cash changes can alter who qualifies, so the list is rebuilt while showing;
            // ReleaseGameObject removes this same handler so the player event never keeps a
            // released dialog alive.
            Game.ctx.sim.player.OnCashChange.Add(OnCashChange);

            // buttons
            UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
            UIUtil.GetButton(_go, "Decline Button").onClick.AddListener(OnDecline);
            UIUtil.GetTextMesh(_go, "Decline Button/Text").text = Services.Loc.Get("ui.moveins.decline");
            UIUtil.GetButton(_go, "Back Button").onClick.AddListener(OnBack);
            UIUtil.GetTextMesh(_go, "Back Button/Text").text = Services.Loc.Get("ui.moveins.back");

            UIUtil.SetScrollRectElasticity(_go, "Scroll View");
            // hide scrollbar until needed
            UIUtil.GetChild(_go, "Scroll View/Scrollbar").SetActive(false);

            // The mouseover type is registered per dialog instance and unregistered on release, so
            // only one live handler exists for MoveInsTenantsEntry at a time.
            Game.serv.mouseovers.Register(MouseOverType.MoveInsTenantsEntry, new MoveInTenantsMouseOver());

            // Runs after the listeners are attached, so the first fill already sees _entryid and
            // _instant set by Show.
            RefreshContents();
        }

        protected override void ReleaseGameObject()
        {
            Game.serv.mouseovers.Unregister(MouseOverType.MoveInsTenantsEntry);

            UIUtil.GetButton(_go, "Back Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Decline Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
            Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
        }

        public void Show(Entity e, string entryid, bool instant)
        {
            _entryid = entryid;
            _instant = instant;
            Show(e);

            // make dialogs sit above each other if multiple hotel rooms requesting move-ins
            if (!instant) {
                // Moving to first sibling draws this dialog beneath later ones, so several hotel
                // room dialogs stack instead of the newest hiding the others.
                _go.transform.SetAsFirstSibling();
                // A value of 1 puts a vertical scrollbar at the top, so a reused dialog starts at
                // the first candidate.
                UIUtil.GetChild(_go, "Scroll View/Scrollbar").GetComponent<Scrollbar>().value = 1f;
            }
        }

        public override void OnShow()
        {
            base.OnShow();

        }

        public override void OnHide()
        {
            base.OnHide();

            // Clearing the id makes any refresh that arrives after hiding a no-op, because
            // RefreshTenantList returns early on null.
            _entryid = null;
        }

        // ------------------------------------------------------------

        private void OnCashChange(Money previous, Money current)
        {
            if (showing) {
                RefreshContents();
            }
        }

        protected override void RefreshContents()
        {
            // Entity lookup can fail while a build is finishing; the else branch closes instead of
            // drawing with a half-ready entity.
            var e = GetEntity();
            // HACK Should be not needed once the correct entity context is always passed here. :-/
            if (e != null && e.initialized && e.components.emptyspace != null) {
                RefreshTenantList();
            }
            else {
                // we are showing for an entity that is not yet ready - IE refreshing for a build that's just finished
                // close on the next frame
                Game.serv.sequencer.CallNextFrame(()=> { if (showing) OnCancel(); });
            };
        }


        private void RefreshTenantList()
        {
            // Returns early without touching the list when there is no entry or the ad has
            // stopped, so stale rows stay as they were.
            var moveins = Game.ctx.sim.moveins;
            if (_entryid == null) {
                return;
            }
            var emptyspace = GetEntity();
            var status = moveins.FindSavedStatus(_entryid);
            if (status.IsNotAdvertising) {
                return;
            }
            var candidates = status.candidates;
            // Entry count drives both the pluralized title and how many rows are kept, so the two
            // always agree.
            var numcands = status.candidates.Count;
            var def = moveins.FindDefByEntryId(_entryid);
            if (def.instant == null) {
                var entry = moveins.FindEntry(def, _entryid);
                // With no matching entry the title still formats, using an empty type.
                var resulttype = (entry == null) ? string.Empty : Services.Loc.Get(entry.locname);
                UIUtil.GetTextMesh(_go, "Title").text = Services.Loc.GetPluralized("ui.moveins.adready", numcands,
                    "name", Services.Loc.Get(emptyspace.config.unit.locname),
                    "type", resulttype);
                // HACK Hide Decline button during tutorial
                UIUtil.GetChild(_go, "Decline Button").SetActive(!Game.serv.tutorial.IsAnyRunning);
            }
            else {
                UIUtil.GetTextMesh(_go, "Title").text = Services.Loc.Get(def.instant.title,
                    "name", Services.Loc.Get(emptyspace.config.unit.locname));
                // Instant move-ins can never be declined, so the button is always hidden for them.
                UIUtil.GetChild(_go, "Decline Button").SetActive(false);
            }

            var container = UIUtil.GetChild(_go, "Scroll View/Contents");
            // Reuses existing rows and creates missing ones with MakeEntry, so every index below
            // numcands has a child with a TenantEntryContext.
            UIUtil.EnsureEntryCount(container, numcands, MakeEntry);

            for (int i = 0; i < numcands; ++i) {
                UpdateEntry(emptyspace, def, container, candidates, i);
            }

            UIUtil.RepositionScrolledContainerEntries(container);
            UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(_go, "Scroll View/Scrollbar"));

            // Only hotel rooms and residential spaces switch images; other types leave whatever
            // image is already shown.
            UpdateImages(def);
        }

        private void UpdateImages(MoveInsDefinition def)
        {
            if (def.type == EmptySpaceType.HotelRoom || def.type == EmptySpaceType.Residential) {
                var stem = def.type == EmptySpaceType.HotelRoom ? "HotelRoom" : "Residential";
                var images = UIUtil.GetChild(_go, "Images");
                // hide all
                UIUtil.WalkChildren(images, tr => tr.gameObject.SetActive(false));
                // show one
                UIUtil.GetChild(images, stem).SetActive(true );
            }
        }


        private GameObject MakeEntry()
        {
            var which = _instant ? UIPrefab.MoveInsTenantEntryResidential : UIPrefab.MoveInsTenantEntry;
            var go = UIUtil.MakeUIPrefab(which);
            var ctx = go.AddComponent<TenantEntryContext>();
            // The lambda captures this row's context, so a reused row acts on whatever UpdateEntry
            // last wrote into it.
            go.GetComponent<Button>().onClick.AddListener(() => OnEntryClick(ctx));
            return go;
        }


        /// <summary>
        /// Attached to each row so click handlers and the mouseover can read the candidate, empty
        /// space id and definition without a lookup.
        /// </summary>
        public class TenantEntryContext : MonoBehaviour
        {
            public int eid;
            public MoveInsDefinition def;
            public UnitInstanceData unitdata;
        }


        /// <summary>
        /// Hotel rooms show a room rate from the hotel sim; every other type shows the market rent
        /// at the space's grid position. shortForm picks the row text over the tooltip text.
        /// </summary>
        public static string GetRentOrRevsString(UnitInstanceData unit, Entity emptyspace, bool shortForm)
        {
            var pos = emptyspace.components.placement.GetGridPosition();
            Money amt = 0;
            string text = null;
            if (emptyspace.config.emptyspace.type == EmptySpaceType.HotelRoom) {
                text = shortForm ? "ui.moveins.hotelroomrate" : "ui.moveins.hotelroomrate.detailed";
                amt = Game.ctx.sim.hotel.ComputeRoomRate(unit.template);
            }
            else {
                text = shortForm ? "ui.moveins.pays" : "ui.moveins.mo.rent";
                amt = UnitConfig.GetRentMarketRate(pos, unit);
            }
            return Services.Loc.Get(text,"amt", Services.Loc.Money(amt));
        }

        private void UpdateEntry(Entity emptyspace, MoveInsDefinition def, GameObject container, List<UnitInstanceData> candidates, int i)
        {
            var unit = candidates[i];
            var go = container.transform.GetChild(i).gameObject;

            // ok is true if they meet criteria, false if not
            var ok = Game.ctx.sim.moveins.CanMoveIn(unit, emptyspace);
            // Disabling the Button component blocks clicks on candidates who fail the criteria
            // while the row stays visible.
            go.GetComponent<Button>().enabled = ok;

            var instant = def.instant != null;

            if (ok) {
                UIUtil.GetTextMesh(go, "Name").text = unit.name ?? string.Empty;
                UIUtil.GetTextMesh(go, "Description").text = instant ? string.Empty : Services.Loc.Get("ui.moveins.resultyes");
                UIUtil.GetTextMesh(go, "Cost").text = GetRentOrRevsString(unit, emptyspace, true);
            }
            else {
                var resultno = Services.Loc.Get("ui.moveins.resultno");
                UIUtil.GetTextMesh(go, "Name").text = TextUtil.ColorifyTextMesh(unit.name ?? string.Empty, "B0B0B0FF", true);
                UIUtil.GetTextMesh(go, "Description").text = TextUtil.ColorifyTextMesh(resultno, "B0B0B0FF", true);
                // Failing rows show a cross instead of a price.
                UIUtil.GetTextMesh(go, "Cost").text = Services.Loc.Get("ui.icon.cross");
            }

            var ctx = go.GetComponent<TenantEntryContext>();
            ctx.unitdata = unit;
            ctx.eid = emptyspace.id;
            // Context is written for every row, qualifying or not, because the tooltip reads it
            // for both.
            ctx.def = def;
        }

        private void OnEntryClick(TenantEntryContext ctx)
        {
            var e = GetEntity();
            // Uses the live entity rather than ctx.eid, so the move-in goes to the space this
            // dialog currently shows.
            var listener = Game.ctx.sim.moveins.PerformMoveIn(ctx.def, _entryid, ctx.unitdata, e);
        }

        private void OnDecline()
        {
            Game.ctx.sim.moveins.DeclineAllCandidates(GetEntity(), _entryid);
        }

        private void OnBack()
        {
            Game.ctx.sim.moveins.OnReturnToAds(GetEntity());
        }
    }

    // ------------------------------------------------------------

    public class MoveInTenantsMouseOver : BaseMouseOver
    {
        private System.Text.StringBuilder _sb = new System.Text.StringBuilder();
        private FeedbackRequirementList _reqs = new FeedbackRequirementList();
        private CommentList _comments = new CommentList();

        public MoveInTenantsDialog.TenantEntryContext GetContext()
        {
            return context.GetComponent<MoveInTenantsDialog.TenantEntryContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.MoveInsTenantMouseOver);
        }

        public override void OnDestroy()
        {
            // Buffers are members reused across refreshes; clearing them on destroy keeps text
            // from one hover out of the next.
            _sb.Length = 0;
            _reqs.Clear();
            _comments.Clear();
            base.OnDestroy();
        }

        public override void RefreshGameObject()
        {
            var ctx = GetContext();
            var unit = ctx.unitdata;
            var template = unit.FindTemplate();

            _sb.AppendLine(Services.Loc.Get("ui.moveins.mo.header", "name", unit.name));
            if (template.unit.locdesc != null) _sb.AppendLine(Services.Loc.Get(template.unit.locdesc));
            _sb.AppendLine();
            // The space is found by id at hover time; if it is gone, only the name and description
            // are shown.
            var emptyspace = Game.ctx.entityman.Find(ctx.eid);
            if (emptyspace != null) {
                _sb.AppendLine(MoveInTenantsDialog.GetRentOrRevsString(unit, emptyspace, false));
                _sb.AppendLine();
                var cost = Game.ctx.sim.moveins.GetMoveInCost(unit, emptyspace);
                _sb.AppendLine(FeedbackUtil.MakeBuildCostFeedbackString(cost));

                // Each Populate call reports whether it added anything, so empty sections add no
                // text; the comments list is shared by the last three calls.
                if (MoveInUtil.PopulateMoveInRequirements(template, emptyspace, _reqs)) _reqs.PopulateString(_sb,1);
                if (MoveInUtil.PopulateSatisfactionMods(template.unit, _comments)) _comments.PopulateString(_sb, true);
                if (MoveInUtil.PopulateNeedTrash(template.unit, _comments)) _comments.PopulateString(_sb, true);
                if (MoveInUtil.PopulateNeedServices(template, _comments)) _comments.PopulateString(_sb, true);
            }

            // ToStringAndReset empties the builder so the next refresh starts fresh.
            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }
    }
}
