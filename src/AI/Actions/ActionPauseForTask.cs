using UnityEngine;
using MideTra.AI;
using MideTra.Math;

using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Session.Entities.Data;
using Game.Services.Settings;

namespace Game.AI.Actions
{
    /// <summary>
    /// Waits out the duration of the peep's current support task, and fails when there is no task.
    /// </summary>
    public class ActionPauseForTask : GameAction
    {
        float _startTime;
        float _endTime;

        public ActionPauseForTask() {}

        public override GameAction Clone()
        {
            return new ActionPauseForTask();
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            SupportTask task = context.agent.components.peep.GetTaskUnsafe();
            if (task == null)
            {
                Logger.Warning("Can't finish missing task for " + context.agent.GetUniqueName());
                Stop(false);
                return;
            }

            float simsecs = task.durationsec;

            // Check for consultant upgrades
            ConsultantManager consultantManager = Game.ctx.sim.consultants;
            bool isService = task.isCategoryService;
            bool isBuilding = task.isCategoryBuilding;

            // Each consultant upgrade halves its own task category, e.g. a 60 second building task
            // takes 30 seconds. The halving happens at most once.
            if ((isBuilding && consultantManager.IsUpgradeActive("cons-c-4"))
                || (isService && consultantManager.IsUpgradeActive("cons-c-5")))
            {
                simsecs /= 2f;
            }

            _startTime = Game.ctx.clock.elapsedSimSeconds;
            _endTime = _startTime + simsecs;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            float elapsedsimsecs = Game.ctx.clock.elapsedSimSeconds;
            if (elapsedsimsecs >= _endTime)
            {
                Stop(true);
            }
        }
    }
}
