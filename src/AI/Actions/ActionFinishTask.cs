using Game.Session;
using Game.Services;
using Game.Session.Board;

namespace Game.AI.Actions
{
    /// <summary>Finishes the active task claimed by the agent and rewards agent.</summary>
    public class ActionFinishTask : GameAction
    {
        public bool success;

        public ActionFinishTask()
        {
        }

        public override GameAction Clone()
        {
            ActionFinishTask newAction = new ActionFinishTask();
            newAction.success = success;
            return newAction;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // Without an assigned task the action fails, logging the agent's name.
            if (!Game.ctx.sim.support.HasAssignedTask(context.agent.id))
            {
                Logger.Log($"Can't finish missing task for {context.agent.GetUniqueName()}");
                Stop(false);
            }
            else
            {
                bool partialComplete = false;
                // A failed task counts as partially complete only when its target entity still
                // exists and lies inside some Nav range.
                if (!success)
                {
                    var task = Game.ctx.sim.support.GetAssignedTaskUnsafe(context.agent.id);
                    var target = Game.ctx.entityman.Find(task.targetid);
                    if (target != null)
                    {
                        var rangeWhereNavTaskTargetIsLocated = Game.ctx.board.nav.ranges.FindRangeThatContains(RangeType.Nav, target.data.placement.gridpos);
                        partialComplete = rangeWhereNavTaskTargetIsLocated != null;
                    }
                }
                // A successful finish always passes partialComplete as false.
                Game.ctx.sim.support.FinishClaimedTask(context.agent, success, partialComplete);
                Stop(true);
            }
        }
    }
}
