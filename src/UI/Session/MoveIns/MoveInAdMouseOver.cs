using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;
using System.Text;
using UnityEngine;
using TMPro;

namespace Game.UI.Session.MoveIns
{
    /// <summary>
    /// Tooltip for an advertisement row, built from the AdEntryContext on the hovered object.
    /// </summary>
    public class MoveInAdMouseOver : BaseMouseOver
    {
        /// <summary>
        /// Reused builder; ToStringAndReset empties it after each refresh so text does not build
        /// up.
        /// </summary>
        private StringBuilder _sb = new StringBuilder();

        public MoveInAdDialog.AdEntryContext GetContext()
        {
            return this.context.GetComponent<MoveInAdDialog.AdEntryContext>();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(global::Game.Util.UIPrefab.MoveInsAdMouseOver);
        }

        public override void RefreshGameObject()
        {
            var ctx = GetContext();
            MoveInsDefinition def = Game.ctx.sim.moveins.FindDefByEntryId(ctx.entryid);
            // Definitions with instant data get only placeholder text; the detailed layout is for
            // delayed ads.
            if(def.instant != null)
            {
                RefreshUsingInstantInfo();
            }
            else
            {
                RefreshUsingDelayedInfo();
            }
        }

        private void RefreshUsingInstantInfo()
        {
            UIUtil.GetTextMesh(go, "Text").text = "...";
        }

        private void RefreshUsingDelayedInfo()
        {
            var ctx = GetContext();
            MoveInsDefinition def = Game.ctx.sim.moveins.FindDefByEntryId(ctx.entryid);
            MoveInsEntry entry = Game.ctx.sim.moveins.FindEntry(def, ctx.entryid);
            MoveInsEntryStatus status = Game.ctx.sim.moveins.FindSavedStatus(ctx.entryid);

            _sb.AppendLine(Loc.Get(
                "ui.moveins.mo.header",
                "name", Loc.Get(entry.locname)
            ));

            // Candidates only count once the ad has finished; any earlier state reports zero
            // responses.
            int num_responses = (status.status == MoveInsEntryStatus.AdType.AdFinished) ? status.candidates.Count : 0;
            _sb.AppendLine(Loc.GetPluralized("ui.moveins.mo.responses", num_responses, "num", num_responses));

            // Wait time and cost are shown only when there is nothing to choose, i.e. the player
            // would be placing a new ad.
            if(num_responses == 0)
            {
                _sb.AppendLine();
                // Raw number of hours, converted with ToString and not formatted as a time span.
                float hours = def.waithours.Evaluate();
                _sb.AppendLine(Loc.Get(
                    "ui.moveins.mo.time",
                    "time", hours.ToString()
                ));
                Money cost = (Money)entry.cost.Evaluate();
                _sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(cost));
            }

            if(entry.reqs != null)
            {
                // Entity is null, so requirements are checked without any particular space.
                FeedbackUtil.AppendRequirementsFeedback(_sb, entry.reqs, prependNewline: true, caller: null);
            }

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }
    }
}
