using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.Util;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Game.Session.Quests;
using Game.Session.Sim;
using TMPro;

namespace Game.UI.Session.Quests 
{
    public class QuestEntryContext : MonoBehaviour
    {
        public bool locked;
        public QuestDefinition def;
    }

    public class QuestDialog : BaseDialog, ICancelableHudDialog
    {
        private GameObject _leftSV;
        private GameObject _rightSV;

        /// <summary>
        /// Quest entries are rebuilt from scratch on every refresh instead of being reused.
        /// </summary>
        public QuestDialog() : base(false) {
        }

        private QuestManager manager { get { return Game.ctx.quest; } }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.QuestDialog, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            _leftSV = UIUtil.GetChild(_go, "Panel/Scroll View Left");
            _rightSV = UIUtil.GetChild(_go, "Panel/Scroll View Right");

            UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(OnClose);
            UIUtil.GetTextMesh(_go, "Panel/Title").text = Services.Loc.Get("ui.quests.title");
            // The active quest limit is read once when the object is created, so a later change to
            // activeQuestsMax does not update this text.
            UIUtil.GetTextMesh(_go, "Panel/Description").text = Services.Loc.Get("ui.quests.description", "num", manager.activeQuestsMax);

            RefreshContents();

            // RefreshContents above runs before these registrations, so entries exist before
            // mouseovers and progress events can touch them.
            Game.serv.mouseovers.Register(MouseOverType.QuestEntry, new QuestEntryMouseOver());
            Game.serv.mouseovers.Register(MouseOverType.QuestCancelMouseover, new QuestCancelMouseover());
            manager.onQuestProgress.Add(OnQuestProgress);
            manager.onQuestComplete.Add(OnQuestComplete);

            UIUtil.SetScrollRectElasticity(_leftSV);
            UIUtil.SetScrollRectElasticity(_rightSV);
        }

        protected override void ReleaseGameObject()
        {
            // Entries are destroyed before the handlers go, so no click or mouseover reaches a
            // half-torn-down dialog.
            RemoveAllEntries(_leftSV);
            RemoveAllEntries(_rightSV);
            manager.onQuestProgress.Remove(OnQuestProgress);
            manager.onQuestComplete.Remove(OnQuestComplete);

            Game.serv.mouseovers.Unregister(MouseOverType.QuestEntry);
            Game.serv.mouseovers.Unregister(MouseOverType.QuestCancelMouseover);
            UIUtil.GetButton(_go, "Panel/Close Button").onClick.RemoveAllListeners();

            _leftSV = _rightSV = null;
        }

        private void OnClose()
        {
            Hide();
        }

        public void RefreshContents()
        {
            // A tooltip may be showing for an entry about to be destroyed, so it is closed before
            // regenerating.
            Game.serv.mouseovers.OnMouseOut(MouseOverType.QuestEntry);
            RegenerateEntries(manager.settings);
            RefreshEntriesVisualState(_leftSV);
            RefreshEntriesVisualState(_rightSV);
        }

        private void OnEntryClick(GameObject entry)
        {
            var context = entry.GetComponent<QuestEntryContext>();

            // RefreshContents rebuilds both columns so the started quest moves to the active side.
            manager.StartQuest(context.def.id, false);
            RefreshContents();
        }

        private void OnCancelClick(GameObject entry)
        {
            var context = entry.GetComponent<QuestEntryContext>();

            // No refresh here; the list updates through whatever the manager does with this dialog
            // after an abandon.
            manager.AbandonQuest(context.def.id, this);
        }

        public override void OnShow()
        {
            base.OnShow();
            // Pausing with this dialog as owner means Unpause in OnHide releases only this
            // dialog's pause.
            Game.ctx.clock.Pause(this);
        }

        public override void OnHide()
        {
            base.OnHide();
            Game.serv.mouseovers.OnMouseOut(MouseOverType.QuestEntry);
            Game.ctx.clock.Unpause(this);
        }


        public bool CanCancel() => true;
        public void OnCancel() => OnClose();


        private void OnQuestProgress(QuestActiveRecord record) {
            // Progress only changes tooltip text, so the mouseover is refreshed instead of
            // rebuilding every entry.
            Game.serv.mouseovers.OnRefreshRequest(MouseOverType.QuestEntry);
        }

        private void OnQuestComplete(QuestCompletedRecord record)
        {
            RefreshContents();
        }

        private void RemoveAllEntries(GameObject scrollview) {
            var container = UIUtil.GetChild(scrollview, "Contents");
            while (container.transform.childCount > 0) {
                var go = container.transform.GetChild(container.transform.childCount-1).gameObject;
                // Detaching first drops childCount at once; Destroy only runs at frame end, so
                // without it the loop would never end.
                go.transform.SetParent(null);
                UnityEngine.Object.Destroy(go);
            }
        }

        private void RegenerateEntries(QuestSettings settings)
        {
            RemoveAllEntries(_leftSV);
            RemoveAllEntries(_rightSV);

            // Filter the results into two groups
            FilterQuestsByActive(settings.items, out var active, out var inactive);

            // Generate the two entry groups
            RegenerateEntriesOfType(active, _leftSV, true);
            // Active quests go left, not-yet-signed ones right; completed quests are dropped by
            // the filter.
            RegenerateEntriesOfType(inactive, _rightSV, false);
        }

        /*
         * Place a group of entries into a container scrollview.
         */
        private void RegenerateEntriesOfType(List<QuestDefinition> defs, GameObject scrollView, bool active)
        {
            var desc = active ? "ui.quests.hasactive" : "ui.quests.haslocked";

            var container = UIUtil.GetChild(scrollView, "Contents");
            var scrollbar = UIUtil.GetChild(scrollView, "Scrollbar");

            // Section description
            AddTextEntry(container, Services.Loc.Get(desc));

            // if there are no entries, print a placeholder...
            if (defs.Count == 0) AddTextEntry(container, Services.Loc.Get(active ? "ui.quests.noneactive" : "ui.quests.noneinactive"));

            // Entries
            foreach (var def in defs) {
                // Hidden quests are skipped; visible but unavailable ones still appear, marked
                // locked.
                if (manager.IsQuestEntryVisible(def)) {
                    var locked = !manager.IsQuestEntryAvailable(def);
                    AddQuestEntry(container, def, locked);
                }
            }

            UIUtil.RepositionScrolledContainerEntries(container);
            UIUtil.ShowOrHideScrollbar(container, scrollbar);
        }

        private void FilterQuestsByActive(List<QuestDefinition> source, out List<QuestDefinition> active, out List<QuestDefinition> inactive)
        {
            active = new List<QuestDefinition>();
            inactive = new List<QuestDefinition>();

            foreach (var def in source) {
                if (manager.IsQuestCompleted(def.id)) continue;

                var isactive = manager.IsQuestActive(def.id);

                if (isactive) {
                    active.Add(def);
                }
                else {
                    inactive.Add(def);
                }
            }
        }


        private void AddTextEntry(GameObject container, string text)
        {
            var go = UIUtil.MakeUIPrefab(UIPrefab.QuestEntryDescription, container);
            UIUtil.GetTextMesh(go, "Text").text = text;
        }

        private void AddQuestEntry(GameObject container, QuestDefinition def, bool locked)
        {
            var entry = UIUtil.MakeUIPrefab(UIPrefab.QuestEntryQuest, container);

            // Setup entry context
            var context = entry.AddComponent<QuestEntryContext>();
            context.def = def;
            context.locked = locked;

            // Accept button events
            var acceptbutton = UIUtil.GetButton(entry, "Accept Button");
            // Captures the entry object so the click reads the context attached just above.
            acceptbutton.onClick.AddListener(() => { OnEntryClick(entry); });

            // Cancel button events
            var cancelbutton = UIUtil.GetButton(entry, "Cancel Button");
            cancelbutton.onClick.AddListener(() => { OnCancelClick(entry); });
        }

        private void RefreshEntriesVisualState(GameObject scrollView)
        {
            var container = UIUtil.GetChild(scrollView, "Contents");

            var trans = container.transform;
            // The cap is read once per pass, so every entry in one refresh sees the same value.
            bool atcap = manager.isAtActiveQuestCap;

            for (int i = 0, c = trans.childCount; i < c; i++) {
                var entry = trans.GetChild(i).gameObject;
                var context = entry.GetComponent<QuestEntryContext>();

                // Section description and placeholder rows have no context and are skipped.
                if (context != null) {
                    var iconMesh = UIUtil.GetTextMesh(entry, "Icon");
                    var nameMesh = UIUtil.GetTextMesh(entry, "Name");
                    var statusMesh = UIUtil.GetTextMesh(entry, "Status");
                    var active = manager.IsQuestActive(context.def.id);

                    var acceptbutton = UIUtil.GetButton(entry, "Accept Button");
                    var cancelbutton = UIUtil.GetButton(entry, "Cancel Button");

                    // Signable only when unlocked, not yet active and under the active cap; any
                    // failing condition shows the cross icon and locked text.
                    var good = !context.locked && !active && !atcap;
                    
                    nameMesh.text = Services.Loc.Get(context.def.locname);
                    iconMesh.text = active ? Services.Loc.Get("ui.icon.check") : good ? string.Empty : Services.Loc.Get("ui.icon.cross");
                    if (active) {
                        statusMesh.text = Services.Loc.Get("ui.quests.active", "percent", Services.Loc.Percentage(manager.ProduceActiveQuestProgress(context.def.id)));
                    }
                    else {
                        // Shows the total reward, start cash plus end cash, e.g. 500 and 1500 show
                        // as 2000.
                        var amt = Services.Loc.Money(context.def.startcash + context.def.endcash);
                        statusMesh.text = Services.Loc.Get(good ? "ui.quests.reward" : "ui.quests.reward.locked", "amt", amt);
                    }

                    // Accept buton
                    acceptbutton.gameObject.SetActive(!active);
                    acceptbutton.interactable = good;
                    var acceptbuttonText = !good ? TextUtil.ColorifyTextMesh(Services.Loc.Get("ui.quests.button.locked"), "808080FF", true) : Services.Loc.Get("ui.quests.button.sign");
                    acceptbutton.GetButtonTextMesh().text = acceptbuttonText;

                    // Cancel button
                    var cancancel = active && Game.ctx.quest.CanAbondonQuest(context.def.id);

                    cancelbutton.gameObject.SetActive(active);
                    cancelbutton.interactable = cancancel;
                    var cancelbuttonText = !cancancel ? TextUtil.ColorifyTextMesh(Services.Loc.Get("ui.build.special.trash.bin"), "808080FF", true) : Services.Loc.Get("ui.build.special.trash.bin");
                    cancelbutton.GetButtonTextMesh().text = cancelbuttonText;

                    // Images visibility
                    var images = UIUtil.GetChild(entry, "Images");
                    // All images are hidden before one is picked, so exactly one of Signed,
                    // Unsigned or Locked shows.
                    UIUtil.WalkChildren(images, (imgtr) => { imgtr.gameObject.SetActive(false); }, false);

                    var visiblechild = UIUtil.GetChild(images, active ? "Signed" : good ? "Unsigned" : "Locked");
                    visiblechild.SetActive(true);
                }
            }
        }
    }

    public class QuestEntryMouseOver : BaseMouseOver
    {
        protected QuestEntryContext GetEntryContext()
        {
            return context.GetComponent<QuestEntryContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.MouseOverQuestEntry);
        }

        /// <summary>
        /// Shared across instances as a static; each refresh ends with ToStringAndReset so the next
        /// starts empty.
        /// </summary>
        protected static StringBuilder _sb = new StringBuilder();

        public override void RefreshGameObject()
        {
            var ctx = GetEntryContext();
            _sb.Append(Services.Loc.Get(ctx.def.locdesc));
            _sb.Append(" ");
            // Pluralization keys off the start cash amount.
            _sb.Append(Services.Loc.GetPluralized("ui.quests.pays", ctx.def.startcash,
                "amt1", Services.Loc.Money(ctx.def.startcash),
                "amt2", Services.Loc.Money(ctx.def.endcash)
                ));
            if (ctx.def.endgrants != null) {
                _sb.AppendLine();
                ctx.def.endgrants.Describe(_sb);
            }
            _sb.AppendLine();

            if (ctx.def.reqs != null) {
                FeedbackUtil.AppendRequirementsFeedback(_sb, ctx.def.reqs, true, (global::Game.Session.Entities.Entity)null);
                _sb.AppendLine();
            }

            if (Game.ctx.quest.IsQuestActive(ctx.def.id)) {
                _sb.AppendLine(Services.Loc.Get("ui.quests.status"));
                // Only reached after IsQuestActive returned true, so the active record exists
                // here.
                var active = Game.ctx.quest.FindActiveQuestUnsafe(ctx.def.id);
                foreach (var goalid in active.goalids) {
                    Game.ctx.goal.ProduceGoalDescription(goalid, _sb);
                }
            }
            else if (Game.ctx.quest.isAtActiveQuestCap) {
                _sb.AppendLine(Services.Loc.Get("ui.quests.status.atcap", "num", Game.ctx.quest.activeQuestsMax));
            }
            else {
                _sb.AppendLine(Services.Loc.Get("ui.quests.status.inactive"));
            }

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }
    }

    public class QuestCancelMouseover : BaseMouseOver
    {
        protected QuestEntryContext GetEntryContext()
        {
            // The cancel button sits inside the entry, so the context is found on a parent instead
            // of the hovered object.
            return context.GetComponentInParent<QuestEntryContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.MouseOverQuestEntry);
        }

        protected static StringBuilder _sb = new StringBuilder();

        public override void RefreshGameObject()
        {
            var ctx = GetEntryContext();

            _sb.AppendLine(Services.Loc.Get("ui.quests.cancel-text"));

            var icon = Game.ctx.quest.CanAbondonQuest(ctx.def.id) ? Services.Loc.Get("ui.icon.check") : Services.Loc.Get("ui.icon.cross");
            // Cancelling costs start cash times the global multiplier; with 500 start cash and a
            // multiplier of 2 the shown cost is 1000.
            var cost = Services.Loc.Money(Game.serv.globals.settings.quests.questcancelmultiplier.value * ctx.def.startcash);
            var requirements = Services.Loc.Get("ui.quests.cancel-requirements", "icon", icon, "amt", cost);
            _sb.AppendLine(requirements);

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }
    }
}
