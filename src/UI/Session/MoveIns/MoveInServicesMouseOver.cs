using Game.Services;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;
using System.Text;
using UnityEngine;
using TMPro;

namespace Game.UI.Session.MoveIns
{
    /// <summary>
    /// Tooltip for a service row: description, then either cost, upkeep, requirements and effects,
    /// or the unmet requirements.
    /// </summary>
    public class MoveInServicesMouseOver : BaseMouseOver
    {
        private StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// Requirement and comment lists are reused across refreshes; their Populate helpers are
        /// relied on to refill them each time.
        /// </summary>
        private FeedbackRequirementList _reqs = new FeedbackRequirementList();
        private CommentList _comments = new CommentList();

        public MoveInServicesDialog.ServicesEntryContext GetContext()
        {
            return this.context.GetComponent<MoveInServicesDialog.ServicesEntryContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(global::Game.Util.UIPrefab.MoveInsServicesMouseOver);
        }

        public override void OnDestroy()
        {
            // Empties the builder in case a refresh stopped early and left text in it.
            _sb.Length = 0;
            base.OnDestroy();
        }

        public override void RefreshGameObject()
        {
            var ctx = GetContext();

            // A row whose template lookup failed gives no tooltip, only an error log.
            if(ctx.template == null)
            {
                Logger.Error($"Malformed button context: {ctx}");
                return;
            }

            UnitConfig unit = ctx.template.unit;

            // Same requirement check as the dialog row, so the tooltip always agrees with whether
            // the button is enabled.
            bool interactable = ctx.entry.reqs.AllSatisfied(null);
            // The description is preferred, with the unit name as fallback when there is none.
            if(unit.locdesc != null)
                _sb.AppendLine(Loc.Get(unit.locdesc));
            else
                _sb.AppendLine(Loc.Get(unit.locname));

            if(interactable)
            {
                RefreshValid(ctx);
            }
            else
            {
                RefreshInvalid(ctx);
            }

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }

        private void RefreshValid(MoveInServicesDialog.ServicesEntryContext ctx)
        {
            EntityTemplate template = ctx.template;
            UnitConfig unit = ctx.template.unit;
            Money buildcost = (Money)unit.buildcost.EvaluateGameStateOnly();
            Money opx = (Money)unit.opx.EvaluateGameStateOnly();
            _sb.AppendLine();
            _sb.AppendLine(Loc.Get("ui.services.mo.ready"));
            _sb.Append(FeedbackUtil.MakeCostFeedbackString(buildcost));
            // Upkeep line only for units with non-zero running cost.
            if(opx != (Money)0)
            {
                _sb.AppendLine();
                _sb.Append(FeedbackUtil.MakeOpxCostFeedbackString(opx));
            }
            // At most 2 placement requirements are listed; when there are none, a blank line is
            // written in their place.
            if(FeedbackUtil.PopulatePlacementRequirements(ctx.template, _reqs))
            {
                _reqs.PopulateString(_sb, max: 2);
            }
            else
            {
                _sb.AppendLine();
            }
            // The three checks add separately, so a unit can show satisfaction, trash and service
            // notes together.
            if(MoveInUtil.PopulateSatisfactionMods(unit, _comments))
            {
                _comments.PopulateString(_sb, true);
            }
            if(MoveInUtil.PopulateNeedTrash(unit, _comments))
            {
                _comments.PopulateString(_sb, true);
            }
            if(MoveInUtil.PopulateNeedServices(template, _comments))
            {
                _comments.PopulateString(_sb, true);
            }

            _sb.AppendLine();
            // Service units always state rent as 0.
            _sb.AppendLine(Loc.Get(
                "ui.moveins.mo.norent",
                "amt", Loc.Money((Money)0)
            ));
        }

        private void RefreshInvalid(MoveInServicesDialog.ServicesEntryContext ctx)
        {
            _sb.AppendLine();
            _sb.Append(Loc.Get("ui.services.mo.invalid"));
            // Lists at most 2 unmet game-state requirements after the "invalid" heading.
            FeedbackUtil.PopulateGameStateRequirements(ctx.entry.reqs, _sb, 2, default);
        }
    }
}
