using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;

namespace Game.UI.Session.GoldenAge {
    /// <summary>
    /// Tooltip for a golden age button, built from the GoldenAgeButtonContext on the hovered
    /// object.
    /// </summary>
    public class GoldenAgeMouseOver : BaseMouseOver {
        public GoldenAgeMouseOver() {}


        protected override UnityEngine.GameObject CreateGameObject() {
            return UIUtil.MakeUIPrefab(UIPrefab.GoldenAgeMouseOver);
        }


        public override void RefreshGameObject() {
            GoldenAgeButtonContext ctx = context.GetComponent<GoldenAgeButtonContext>();
            if (ctx == null) {
                Logger.Warning("Missing button context? " + context);
                return;
            }
            _sb.AppendLine(Loc.Get(ctx.option.locname));
            _sb.AppendLine();
            _sb.AppendLine(Loc.Get(ctx.option.locdesc));
            _sb.AppendLine();
            int cost = Game.ctx.sim.goldenage.GetAgeCost(ctx.option);
            // The cost is negated so the amount shows as a spend of buzz.
            _sb.AppendLine(FeedbackUtil.MakeCostFeedbackString(TokenType.Buzz, -cost));
            if (ctx.option.reqs != null) {
                FeedbackUtil.PopulateGameStateRequirements(ctx.option.reqs, _sb, 1);
            }
            // ToStringAndReset empties the shared static builder so the next refresh starts clean.
            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }


        private static System.Text.StringBuilder _sb = new System.Text.StringBuilder();
    }
}
