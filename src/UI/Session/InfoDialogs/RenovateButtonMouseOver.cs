using Game.UI.MouseOvers;
using UnityEngine;
using UnityEngine.UI;
using Game.Util;
using Game.Services;
using Game.Session.Entities;
using System;
using System.Text;
using Game.Session.Sim;
using Game.Session.Entities.Config;

namespace Game.UI.Session.InfoDialogs
{
    /// <summary>
    /// Hover tooltip for the renovate button: one check or cross line per requirement, then a
    /// closing note.
    /// </summary>
    public class RenovateButtonMouseOver : BaseMouseOver
	{
        /// <summary>
        /// Shared by every instance; each refresh must end with ToStringAndReset so no text carries
        /// into the next tooltip.
        /// </summary>
        protected static StringBuilder _sb = new StringBuilder();
        private Func<Entity> _efn;

        public RenovateButtonMouseOver(Func<Entity> entityfn)
        {
            _efn = entityfn;
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.InfoMouseOver);
        }

        public override void RefreshGameObject()
		{
            // The entity is fetched on each refresh, so the tooltip follows whatever the getter
            // returns now; with no entity the text is left as it was.
            var entity = _efn();
            if (entity == null) { return; }

            _sb.AppendLine(Loc.Get("ui.unitinfo.mo.renovate"));
            _sb.AppendLine();

            Money cost = Game.ctx.sim.support.GetRenovationCost(entity);
            bool playerCanAfford = Game.ctx.sim.player.CanSpend(cost);
            AddCheckOrX(playerCanAfford);
            _sb.AppendLine(Loc.Get("ui.unitinfo.mo.renovate.cost", "cost", Loc.Money(cost)));

            bool maintStaffExists = Game.ctx.entityman.UnitExistsByTemplate("support-maintenance");
            AddCheckOrX(maintStaffExists);
            _sb.AppendLine(Loc.Get("reqs.count.atleast", "name", Loc.Get("unitname.support.maintenance"), "num", "1"));

            // Met only once grime has reached the repair threshold; a lower value shows a cross.
            AddCheckOrX(entity.data.unit.grime >= UnitConfig.GRIME_REPAIR_THRESHOLD);
            _sb.AppendLine(Loc.Get("reqs.needsrenovation"));

            // A renovation task already queued for this entity shows a cross, so the same unit is
            // not queued twice.
            bool notSheduled = !Game.ctx.sim.support.DoesTaskExist(SupportTaskType.TaskRenovate, entity.id);
            AddCheckOrX(notSheduled);
            _sb.AppendLine(Loc.Get("reqs.nonescheduled"));

            _sb.AppendLine();
            _sb.AppendLine(Loc.Get("ui.unitinfo.mo.renovate.ep"));

            UIUtil.GetTextMesh(go, "Text").text = _sb.ToStringAndReset();

        }

        /// <summary>
        /// Sprite 9 marks a met requirement and sprite 10 an unmet one; the trailing space keeps
        /// the icon apart from the text.
        /// </summary>
        private void AddCheckOrX(bool condition)
        {
            if (condition) _sb.Append("<sprite=9> ");
            else _sb.Append("<sprite=10> ");
        }
    }
}
