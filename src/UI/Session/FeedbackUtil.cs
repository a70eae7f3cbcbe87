using System.Collections.Generic;
using System.Text;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.Util;
using Game.Services.Settings;

namespace Game.UI.Session {
    /// <summary>
    /// Builds localized tooltip lines for costs and requirements; every line pairs a check or cross
    /// icon with its text.
    /// </summary>
    public static class FeedbackUtil {
        public static string MakeIconString(bool pass) {
            return Loc.Get(!pass ? "ui.icon.cross" : "ui.icon.check");
        }


        public static string MakeIconFeedbackString(bool pass, string message) {
            return Loc.Get(
                    "ui.iconline",
                    "icon", MakeIconString(pass),
                    "text", message);
        }

        
        /// <summary>
        /// A zero cost shows the "free" text instead of a number, but the icon still reflects
        /// CanSpend for that zero amount.
        /// </summary>
        public static string MakeCostFeedbackString(Money cost) {
            bool canAfford = Game.ctx.sim.player.CanSpend(cost);
            string text = cost != 0 ?
                    Loc.Get("ui.withicon.cashcost", "x", Loc.FormatNumber((int)cost)) :
                    Loc.Get("ui.withicon.free");
            return Loc.Get(
                    "ui.iconline",
                    "icon", MakeIconString(canAfford), 
                    "text", text);
        }


        /// <summary>
        /// Passes the amount through unchanged, so callers that want a spend shown as negative must
        /// negate it themselves, as the golden age mouseover does.
        /// </summary>
        public static string MakeCostFeedbackString(TokenType token, int amount) {
            bool canAfford = Game.ctx.sim.player.CanSpendTokens(token, amount);
            string text = TokenUtil.GetTokenNumLoc(token, amount);
            return Loc.Get(
                "ui.iconcostline",
                "icon", MakeIconString(canAfford), 
                "text", text);
        }


        /// <summary>
        /// The cast to int truncates any fractional part of the money value before formatting.
        /// </summary>
        public static string MakeOpxCostFeedbackString(Money cost) {
            bool canAfford = Game.ctx.sim.player.CanSpend(cost);
            return Loc.Get(
                    "ui.iconopxcost",
                    "icon", MakeIconString(canAfford),
                    "x", Loc.FormatNumber((int)cost));
        }

        
        /// <summary>
        /// Zero selects a separate "free" key; the number is still passed in as an argument either
        /// way.
        /// </summary>
        public static string MakeBuildCostFeedbackString(Money cost) {
            bool canAfford = Game.ctx.sim.player.CanSpend(cost);
            string key = cost != 0 ? "ui.iconbuildcost" : "ui.iconbuildcostfree";
            return Loc.Get(
                    key,
                    "icon", MakeIconString(canAfford),
                    "x", Loc.FormatNumber((int)cost));
        }


        /// <summary>
        /// Requirements whose explanation is not visible add nothing, not even an icon line.
        /// </summary>
        public static void AddRequirementFeedbackString(
                StringBuilder sb, IRequirement req, bool pass) {
            RequirementExplanation explain = req.Explain();
            if (explain.visible) {
                sb.AppendLine(Loc.Get(
                        "ui.iconline", 
                        "icon", MakeIconString(pass),
                        "text", explain.text));
            }
        }


        /// <summary>
        /// Null or empty requirements leave the builder untouched, including the leading blank
        /// line.
        /// </summary>
        public static void AppendRequirementsFeedback(
                StringBuilder sb, GameStateRequirements reqs, 
                bool prependNewline=true, Entity caller = null) {
            if (reqs != null && reqs.Count > 0) {
                if (prependNewline) {
                    sb.AppendLine();
                }
                for (int i = 0; i < reqs.Count; ++i) {
                    IGameStateRequirement req = reqs[i];
                    bool pass = req.IsSatisfied(caller);
                    AddRequirementFeedbackString(sb, req, pass);
                }
            }
        }


        /// <summary>
        /// Unlike the game-state overload, the leading blank line is skipped when the builder is
        /// still empty.
        /// </summary>
        public static void AppendRequirementsFeedback(
                StringBuilder sb, PlacementRequirements reqs, EntityTemplate template, 
                GridPos pos, bool prependNewline=true) {
            if (reqs != null && reqs.Count > 0) {
                if (prependNewline && sb.Length > 0) {
                    sb.AppendLine();
                }
                // The cell may be null for a position off the grid; it is passed to each
                // requirement as is.
                GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(pos);
                for (int i = 0; i < reqs.Count; i++) {
                    IPlacementRequirement req = reqs[i];
                    bool pass = req.CanPlace(template, cell, pos);
                    AddRequirementFeedbackString(sb, req, pass);
                }
            }
        }


        /// <summary>
        /// Negates the cost before formatting, so a cost of 5 is shown as -5 tokens.
        /// </summary>
        public static string MakeTokenCostFeedbackString(TokenType type, int cost) {
            Player player = Game.ctx.sim.player;
            bool canAfford = player.CanSpendTokens(type, cost);
            string icon = Loc.Get(!canAfford ? "ui.icon.cross" : "ui.icon.check");
            return Loc.Get("ui.iconcostline",
                    "icon", icon,
                    "text", TokenUtil.GetTokenNumLoc(type, -cost));
        }


        /// <summary>
        /// Uses the shared static list _gsreqs, so this is not reentrant; the list is cleared
        /// before and after use. Returns false and appends nothing when reqs is empty.
        /// </summary>
        public static bool PopulateGameStateRequirements(
                GameStateRequirements reqs, StringBuilder sb, int newlines = 1, 
                Entity caller = null) {
            _gsreqs.Clear();
            for (int i = 0; i < reqs.Count; i++) {
                bool passes = reqs[i].IsSatisfied(caller);
                _gsreqs.Add(
                    new FeedbackRequirementEntry(
                            passes,
                            reqs[i]));
            }
            if (_gsreqs.Count > 0) {
                _gsreqs.PopulateString(sb, newlines);
                _gsreqs.Clear();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks only position-independent parts: unit requirements via CanAddUnit and game-state
        /// requirements with no caller. A requirement that is neither always counts as passing.
        /// Clears results first.
        /// </summary>
        public static bool PopulatePlacementRequirements(
                EntityTemplate candidate, FeedbackRequirementList results) {
            results.Clear();
            PlacementRequirements reqs = candidate.placement.reqs;
            if (reqs != null) {
                for (int i = 0; i < reqs.Count; i++) {
                    bool passes = true;
                    IPlacementRequirement req = reqs[i];
                    if (req is IUnitRequirement unitreq) {
                        passes &= unitreq.CanAddUnit(candidate);
                    }
                    if (req is IGameStateRequirement gsreq) {
                        passes = passes && gsreq.IsSatisfied(null);
                    }
                    FeedbackRequirementEntry fbr = new FeedbackRequirementEntry(
                            passes,
                            req);
                    results.Add(fbr);
                }
            }
            return results.Count > 0;
        }


        /// <summary>
        /// False for an unknown template, an unaffordable build cost, or any failing
        /// position-independent requirement.
        /// </summary>
        public static bool CanTemplateBePlacedSomewhere(string template) {
            EntityTemplate candidate = Game.ctx.entityman.FindTemplate(template);
            if (candidate == null) {
                return false;
            }

            if (candidate.unit != null) {
                Money cost = (Money)candidate.unit.buildcost.EvaluateGameStateOnly();
                if (!Game.ctx.sim.player.CanSpend(cost)) {
                    return false;
                }
            }
            if (PopulatePlacementRequirements(candidate, _canreqs)) {
                // the actual grid position is not known here, so only
                // position-independent requirements are checked.
                bool all = _canreqs.AllValid();
                _canreqs.Clear();
                if (!all) {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Appends to the given list, or to a new one when null, and returns it so callers can
        /// reuse a list.
        /// </summary>
        public static List<string> PopulateSatisfactionReasons(
                Entity e, bool warnOnMoveOut, List<string> reasons = null) {
            // Values within plus or minus 0.01 are treated as zero and produce no reason.
            const float THRESHOLD = 0.01f;
            if (reasons == null) {
                reasons = new List<string>();
            }

            if (warnOnMoveOut && e.components.unit.IsInDangerOfMovingOut()) {
                // Hotel rooms and event spaces use their own move-out wording.
                bool vegas = e.config.hotelroom != null || e.config.eventspace != null;
                string key = vegas ? 
                        "ui.details.moveoutdangervegas" : 
                        "ui.details.moveoutdanger";
                reasons.Add(Loc.Get(key));
            }
            
            UnitData ud = e.data.unit;
            for (int i = 0, c = ud.satreasons.Count; i < c; ++i) {
                float reasonVal = ud.satreasons[i];
                if (reasonVal > THRESHOLD || reasonVal < -THRESHOLD) {
                    // Relies on satreasons being indexed by the SatisfactionReason enum value.
                    SatisfactionReason reason = (SatisfactionReason)i;
                    switch (reason) {
                        case SatisfactionReason.ReasonUtilsPower:
                        case SatisfactionReason.ReasonUtilsWater:
                        case SatisfactionReason.ReasonUtilsGas:
                        case SatisfactionReason.ReasonUtilsPhone:
                        case SatisfactionReason.ReasonUtilsCable:
                        case SatisfactionReason.ReasonUtilsHVAC:
                            reasons.Add(FindUtilityReason(e, reason, reasonVal > 0));
                            break;
                        case SatisfactionReason.ReasonGoldenAge:
                            ApplyCurrentGoldenAgeReason(reason, reasonVal > 0, reasons);
                            break;
                        case SatisfactionReason.ReasonPlacementReq:
                            // Adds one line per failed placement requirement, each prefixed with
                            // the neutral face icon, rather than a single reason.
                            e.components.unit.GetFailedRequirementsStrings(e, reasons, Loc.Get("ui.face.neutral") + " ");
                            break;
                        case SatisfactionReason.ReasonMallDirectory:
                            ApplyOnlyPositiveReason(reason, reasonVal > 0, reasons);
                            break;
                        default:
                            reasons.Add(SatisfactionUtil.GetUIReasonString(reason, reasonVal > 0));
                            break;
                    }
                }
            }

            PopulateFailedRequests(e, reasons);

            return reasons;
        }


        /// <summary>
        /// Builds the key "ui.taskfail." plus the lowercased enum name in the shared tmp_sb, which
        /// is reset afterwards.
        /// </summary>
        private static string GetTaskFailureString(SupportTaskType type) {
            string key = System.Enum.GetName(typeof(SupportTaskType), type).ToLowerInvariant();
            tmp_sb.Append("ui.taskfail.");
            tmp_sb.Append(key);
            string loc = Loc.Get(tmp_sb.ToString());
            tmp_sb.Length = 0;
            return loc;
        }


        /// <summary>
        /// Uses the shared tmp_taskset, cleared both before and after, so calls must not overlap.
        /// </summary>
        private static void PopulateFailedRequests(Entity e, List<string> reasons) {
            tmp_taskset.Clear();
            e.components.unit.FindTimedOutRequests(ref tmp_taskset);
            if (tmp_taskset.Count > 0) {
                foreach (var st in tmp_taskset) {
                    reasons.Add(GetTaskFailureString(st));
                }
            }
            tmp_taskset.Clear();
        }


        private static string FindUtilityReason(
                Entity e, SatisfactionReason reason, bool positive) {
            RangeType rangetype = ReasonToRangeType(reason);
            string key = SatisfactionUtil.GetUIReasonKey(reason, positive);
            // When connected, the key gets a "cap" suffix, for example a key K becomes "Kcap".
            bool capped = e.components.unit.IsConnectedToUtilities(rangetype);
            if (capped) {
                key += "cap";
            }
            return Loc.Get(key);
        }


        private static void ApplyCurrentGoldenAgeReason(
            SatisfactionReason reason, bool positive, List<string> reasons) {
            // With no active golden age, the reason is dropped silently.
            GoldenAgeOption option = Game.ctx.sim.goldenage.GetActiveAgeOrNull();
            if (option != null) {
                string key = SatisfactionUtil.GetUIReasonKey(reason, positive);
                reasons.Add(
                        Loc.Get(
                            key,
                            "name", Loc.Get(option.locname)));
            }
        }


        private static void ApplyOnlyPositiveReason(
            SatisfactionReason reason, bool positive, List<string> reasons) {
            if (positive) {
                string key = SatisfactionUtil.GetUIReasonKey(reason, positive);
                reasons.Add(Loc.Get(key));
            }
        }


        /// <summary>
        /// Non-utility reasons map to Nav; only the utility cases reach this from
        /// FindUtilityReason.
        /// </summary>
        private static RangeType ReasonToRangeType(SatisfactionReason reason) {
            switch (reason) {
                case SatisfactionReason.ReasonUtilsCable:
                    return RangeType.UtilCable;
                case SatisfactionReason.ReasonUtilsGas:
                    return RangeType.UtilGas;
                case SatisfactionReason.ReasonUtilsPhone:
                    return RangeType.UtilPhone;
                case SatisfactionReason.ReasonUtilsPower:
                    return RangeType.UtilPower;
                case SatisfactionReason.ReasonUtilsWater:
                    return RangeType.UtilWater;
                case SatisfactionReason.ReasonUtilsHVAC:
                    return RangeType.UtilHVAC;
                default:
                    return RangeType.Nav;
            }
        }


        /// <summary>
        /// Writes the description first only when the builder is still empty, then costs, then
        /// placement requirements.
        /// </summary>
        public static void PopulateFromTemplate(
                StringBuilder sb, 
                EntityTemplate template) {
            sb.AppendLinesIfNotEmpty(2);

            // first we need desc. this lets us know if there is meter information
            // or regular description information
            if (sb.Length == 0 && 
                    template.closet != null && 
                    template.unit != null) {
                // closet details get displayed, because we get meter information
                // from the closet in this case.
                string meterString =  ClosetComponent.GetMeterDescription(template);
                if (meterString != null) {
                    sb.AppendLine(meterString, countNewlines: 2);
                }
            }
            if (sb.Length == 0 && template.unit != null) {
                // this covers the case where the closet had nothing to say,
                // as can be the case for decorative stuff.
                sb.AppendLine(Loc.Get(template.unit.locdesc), countNewlines: 2);
            }

            // build cost for unit
            if (template.unit != null) {
                Money buildCost = (Money)template.unit.buildcost.EvaluateGameStateOnly();
                sb.AppendLine(MakeBuildCostFeedbackString(buildCost));
            }
            // ongoing cost for unit
            if (template.unit != null && template.unit.opx != null) {
                Money cost = (Money)template.unit.opx.EvaluateGameStateOnly();
                // A zero running cost is omitted entirely, unlike the build cost, which always
                // shows.
                if (cost != 0) {
                    sb.AppendLine(MakeOpxCostFeedbackString(cost));
                }
            }
            if (template.closet != null && template.closet.opx != null) {
                Money cost = (Money)template.closet.opx.EvaluateGameStateOnly();
                if (cost != 0) {
                    sb.AppendLine(MakeOpxCostFeedbackString(cost));
                }
            }

            // show placement requirements
            if (template.placement.reqs != null) {
                if (PopulatePlacementRequirements(template, _poptmpreqs)) {
                    _poptmpreqs.PopulateString(sb, 1);
                }
                _poptmpreqs.Clear();
            }
        }


        private static FeedbackRequirementList _gsreqs = new FeedbackRequirementList();
        private static FeedbackRequirementList _canreqs = new FeedbackRequirementList();
        private static StringBuilder tmp_sb = new StringBuilder();
        private static HashSet<SupportTaskType> tmp_taskset = new HashSet<SupportTaskType>(
                new SupportTaskTypeEqualityComparer());
        private static FeedbackRequirementList _poptmpreqs = new FeedbackRequirementList();
    }
}
