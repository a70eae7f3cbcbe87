using Game.UI.MouseOvers;
using UnityEngine;
using UnityEngine.UI;
using Game.Util;
using Game.Services;
using Game.UI.Session.MoveIns;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems.Requirements;
using System;
using System.Text;
using System.Linq;
using Game.Session.Sim;
using Game.Session.Entities.Data;
using System.Collections.Generic;

namespace Game.UI.Session.InfoDialogs
{
    /// <summary>
    /// Base for unit tooltips; the builder and lists are static, so every subclass must empty them
    /// before returning.
    /// </summary>
    public abstract class AbstractUnitInfoMouseOver : BaseMouseOver
	{
        protected static StringBuilder _sb = new StringBuilder();
        protected static FeedbackRequirementList _reqs = new FeedbackRequirementList();
        protected static CommentList _comments = new CommentList();

        protected Func<Entity> _efn;

        public AbstractUnitInfoMouseOver(Func<Entity> entityfn)
        {
            _efn = entityfn;
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.InfoMouseOver);
        }
    }

    public class SatisfactionInfoMouseOver : AbstractUnitInfoMouseOver
	{
        public SatisfactionInfoMouseOver(Func<Entity> entityfn) : base(entityfn)
        {

        }

		/// <summary>
		/// Unlike the other tooltips this does not check for a null entity, so the getter must
		/// return one.
		/// </summary>
		public override void RefreshGameObject()
		{
            Entity e = _efn();
            var config = e.config as EntityTemplate;

            // show all the move-in requirements building needs
            if (MoveInUtil.PopulateMoveInRequirements(config, e, _reqs))
            {
                _reqs.PopulateString(_sb, 0);
            }

            // negative mods
            if (MoveInUtil.PopulateSatisfactionMods(config.unit, _comments))
            {
                // Passing whether text is already present lets each block be set apart only when
                // something came before it.
                _comments.PopulateString(_sb, _sb.Length > 0);
            }

            if (MoveInUtil.PopulateNeedTrash(config.unit, _comments))
            {
                _comments.PopulateString(_sb, _sb.Length > 0);
            }

            if (MoveInUtil.PopulateNeedServices(config, _comments))
            {
                _comments.PopulateString(_sb, _sb.Length > 0);
            }

            // reset for the next refresh
            _reqs.Clear();
            _comments.Clear();

			UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
		}
    }

    public class EmployeesResidentsMouseOver : AbstractUnitInfoMouseOver
	{
        /// <summary>
        /// Shared scratch list; it is cleared after use so the next refresh starts empty.
        /// </summary>
        protected static List<Entity> _peeps = new List<Entity>();

        public EmployeesResidentsMouseOver(Func<Entity> entityfn) : base(entityfn)
        {

        }

        public override void RefreshGameObject()
        {
            var e = _efn();
            if (e == null || e.data.unit == null) { return; }

            bool isWorkplace = e.data.workplace != null;
            bool isResidence = e.data.residence != null;

            // title
            _sb.AppendLine(e.components.unit.GetInstanceOrCategoryName());

            // residents
            GetPeepsIntoList(e, ref _peeps);

            // A unit with neither workplace nor residence data gets the residents label and a
            // count of zero.
            _sb.AppendLine(Loc.Get(isWorkplace ? "ui.unitinfo.workers" : "ui.unitinfo.residents", "x", _peeps.Count));
            if (_peeps.Count > 0) 
            {
                _sb.AppendLine();
                for (int i = 0, n = _peeps.Count; i < n; i++)
                {
                    Entity peepe = _peeps[i];
                    PController happiness = peepe.data.peep.happiness;

                    string texticon = Loc.Get(UnitInfoDialog.HappinessToSpriteKey(happiness.current));
                    string lastthought = PeepData.GetLastThought(peepe);

                    _sb.AppendLine(Loc.Get("ui.unitinfo.mo.peepinfo.line",
                        "sprite", texticon,
                        "name", peepe.data.peep.name,
                        "thought", lastthought
                    ));
                }
                // Cleared only inside this branch, which is enough because an empty list needs no
                // clearing.
                _peeps.Clear();
                _sb.AppendLine(Loc.Get(isWorkplace ? "ui.unitinfo.mo.fworker" : "ui.unitinfo.mo.fresident"));
            }

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }

        private static Entity GetPeep(int id) { return Game.ctx.entityman.Find(id); }

        private void GetPeepsIntoList(Entity place, ref List<Entity> list)
        {
            IEnumerable<int> ids = GetPeepsIdsOrNull(place);
            if (ids != null)
            {
                // Ids that no longer resolve to an entity are dropped, so the count shows only
                // people that still exist.
                list.AddRange(ids.Select(GetPeep).Where(e => e != null));
            }
        }

        private IEnumerable<int> GetPeepsIdsOrNull(Entity place)
        {
            if (place == null) return null;

            // Workplace is checked first, so a unit with both kinds of data lists its workers
            // only.
            if (place.data.workplace != null) 
                return place.data.workplace.workers.Select(w => w.id);
            
            else if (place.data.residence != null) 
                return place.data.residence.residents.peeps.Select(r => r.id);

            return null;
        }
    }

    public class RelocationMouseOver : AbstractUnitInfoMouseOver
    {
        public RelocationMouseOver(Func<Entity> entityfn) : base(entityfn)
        {

        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.TextMouseover);
        }

        public override void RefreshGameObject()
        {
            var e = _efn();

            // A unit that cannot move gets only the failure line; cost and requirements are not
            // worked out.
            var inherit = e.config.unit.IsRelocationPossible;
            if (!inherit)
            {
                _sb.Append(Loc.Get("ui.unitinfo.reloc.fail"));
            }
            else
            {
                var config = e.config.unit.relocation;
                var globalreq = Game.serv.globals.settings.economy.relocation.reqs;

                Money cost = config.GetCashCost(e);
                int favcost = config.GetFavorsCost(e);
                bool canAfford = RelocationConfig.CanBuy(e);
                bool canRelocate = RelocationConfig.CanBuyAndReqsPass(e);

                _sb.AppendLine(Loc.Get(canRelocate ? "ui.unitinfo.reloc.desc" : "ui.unitinfo.reloc.locked"));
                _sb.AppendLine();
                // With a favor cost of zero only the cash line is used; otherwise cash and favors
                // share one line.
                string cashdesc = Loc.Get(favcost == 0 ? "ui.mode.reloc.cash" : "ui.mode.reloc.both", "cost", Loc.Money(cost), "num", favcost);
                _sb.AppendLine(FeedbackUtil.MakeIconFeedbackString(canAfford, cashdesc));
                // Global relocation requirements come first, then the unit's own; the bool tells
                // the two apart.
                FeedbackUtil.AppendRequirementsFeedback(_sb, globalreq, true, e);
                FeedbackUtil.AppendRequirementsFeedback(_sb, config.reqs, false, e);
            }

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();
        }
    }
}
