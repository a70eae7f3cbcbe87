using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Game.UI.Session.MoveIns
{
    /// <summary>
    /// Dialog listing the service units of one ServiceType with status, placement cost and lock
    /// state; the game clock is paused while it is open.
    /// </summary>
    public class MoveInServicesDialog : BaseDialog, ICancelableHudDialog
    {
        private ServiceType _type;
        private ServicesDefinition _def = null;

        public MoveInServicesDialog() : base(false)
        {
        }

        protected override GameObject CreateGameObject()
        {
            // Root is attached to canvas, due to dynamic sorting
            return UIUtil.MakeUIPrefab(UIPrefab.MoveInsServicesDialog, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(OnCancel);
            UIUtil.SetScrollRectElasticity(_go, "Panel/Scroll View");
            UIUtil.GetChild(_go, "Panel/Scroll View/Scrollbar").SetActive(false);

            Game.serv.mouseovers.Register(global::Game.UI.MouseOvers.MouseOverType.MoveInsServiceEntry, new MoveInServicesMouseOver());

            Refresh();
        }

        public override void OnShow()
        {
            base.OnShow();
            // Pause and Unpause are both keyed by this dialog, and every OnShow is paired with an
            // OnHide.
            Game.ctx.clock.Pause(this);
        }

        public override void OnHide()
        {
            Game.ctx.clock.Unpause(this);
            base.OnHide();
        }

        protected override void ReleaseGameObject()
        {
            Game.serv.mouseovers.Unregister(global::Game.UI.MouseOvers.MouseOverType.MoveInsServiceEntry);
            // Cleared on release so a later show without ShowType reaches the error path in
            // Refresh and not stale data.
            _def = null;
            _type = ServiceType.None;
        }

        public void ShowType(ServiceType type)
        {
            _type = type;
            // First definition with a matching type, or null if none; Refresh logs and leaves the
            // panel unchanged then.
            _def = Game.serv.globals.settings.economy.services.Find(def => def.servicetype == _type);
            if(!showing)
            {
                this.Show();
            }
            else
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // Closes any open tooltip first, since its row context is about to be rewritten.
            Game.serv.mouseovers.OnMouseOut(global::Game.UI.MouseOvers.MouseOverType.MoveInsServiceEntry);

            if(_def == null || _def.entries == null)
            {
                Logger.Error($"Cannot display services of type: {_type}");
                return;
            }

            UIUtil.GetTextMesh(_go, "Panel/Body").text = Loc.Get(_def.locname);

            GameObject container = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
            Transform ct = container.transform;
            UIUtil.EnsureEntryCount(container, _def.entries.Count, MakeEntry);

            // Loop runs to the child count, which assumes EnsureEntryCount leaves exactly
            // entries.Count children; extra children would go past the end of the list.
            for(int i = 0, num = ct.childCount; i < num; i++)
            {
                Transform child = ct.GetChild(i);
                ServicesDefinitionDetail entry = _def.entries[i];
                UpdateEntry(i, child.gameObject, entry);
            }

            UIUtil.RepositionScrolledContainerEntries(container, true);
            UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(_go, "Panel/Scroll View/Scrollbar"));
        }

        private GameObject MakeEntry()
        {
            GameObject go = UIUtil.MakeUIPrefab(UIPrefab.MoveInsServicesDialogEntry);
            ServicesEntryContext ctx = go.AddComponent<ServicesEntryContext>();
            go.GetComponent<Button>().onClick.AddListener(()=>OnClick(ctx));
            // Empty text so a new prefab measures as empty before its first update.
            UIUtil.GetTextMesh(go, "Text").text = string.Empty; // for sizing
            return go;
        }

        private void UpdateEntry(int i, GameObject go, ServicesDefinitionDetail entry)
        {
            var ctx = go.GetComponent<ServicesEntryContext>();
            ctx.entry = entry;
            ctx.index = i;
            ctx.template = Game.ctx.entityman.FindTemplate(entry.template);

            // Null means the requirements are checked against game state only, with no entity.
            bool interactable = entry.reqs.AllSatisfied(null);

            string servicekey = "ui.services.name";

            SupportTaskType support_type = Game.ctx.sim.support.FindSingleSupportTaskProvidedByService(ctx.template);
            if(support_type != SupportTaskType.None)
            {
                bool available = Game.ctx.sim.support.IsServiceUnitAvailable(support_type);
                if(available)
                {
                    // Four statuses come from two checks: whether a unit is available and whether
                    // more than 3 requests timed out yesterday and today.
                    if(Game.ctx.sim.support.IsServiceNeededAndTimedOut(support_type, yesterday: true, today: true, threshold: 3))
                    {
                        servicekey = "ui.services.statusneeded";
                    }
                    else
                    {
                        servicekey = "ui.services.statusok";
                    }
                }
                else
                {
                    if(Game.ctx.sim.support.IsServiceNeededAndTimedOut(support_type, yesterday: true, today: true, threshold: 3))
                    {
                        servicekey = "ui.services.statusbuild";
                    }
                    else
                    {
                        servicekey = "ui.services.statusnone";
                    }
                }
            }

            string stattext = Loc.Get(
                servicekey,
                "name", Loc.Get(entry.locname)
            );

            if(interactable)
            {
                Money cost = new global::Game.Session.Sim.Money(ctx.template.unit.buildcost.EvaluateGameStateOnly());
                UIUtil.GetTextMesh(go, "Icon").text = Loc.Get("ui.services.icon");
                UIUtil.GetTextMesh(go, "Text").text = stattext;
                UIUtil.GetTextMesh(go, "Cost").text = Loc.Get(
                    "ui.services.place",
                    "cost", Loc.Money(cost)
                );
            }
            else // disabled
            {
                UIUtil.GetTextMesh(go, "Icon").text = TextUtil.ColorifyTextMesh(Loc.Get("ui.services.icon"), "B0B0B0FF", force: true);
                UIUtil.GetTextMesh(go, "Text").text = TextUtil.ColorifyTextMesh(stattext, "B0B0B0FF", force: true);
                UIUtil.GetTextMesh(go, "Cost").text = Loc.Get("ui.icon.lock");
            }
            go.GetComponent<Button>().enabled = interactable;
            // Hidden by the visibility requirements, separate from the interactable flag; a hidden
            // row still keeps its slot index.
            go.SetActive(entry.visreqs.AllSatisfied(null));
        }

        private void OnClick(ServicesEntryContext ctx)
        {
            // Placement comes from the clicked row's template; the dialog is left open.
            Game.ctx.sim.moveins.StartMovingInService(ctx.template);
        }

        public bool CanCancel()
        {
            return true;
        }

        public void OnCancel()
        {
            this.Hide();
        }

        public class ServicesEntryContext : MonoBehaviour
        {
            public int index;
            public ServicesDefinitionDetail entry;
            public EntityTemplate template;
        }
    }
}
