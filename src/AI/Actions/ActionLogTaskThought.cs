using Game.AI;
using Game.Services;
using Game.Session;
using Game.Session.Entities.Data;

namespace Game.AI.Actions
{
    /// <summary>Log a thought for the performer that references the name of a task.</summary>
    public class ActionLogTaskThought : GameAction
    {
        public float valence;
        
        public ActionLogTaskThought()
        {
        }

        public override GameAction Clone()
        {
            ActionLogTaskThought newAction = new ActionLogTaskThought();
            newAction.valence = valence;
            return newAction;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // Zero valence counts as positive. Assumes the running script is a GameScript; any
            // other type makes the cast null.
            PeepThought thought = FindThought((Script as GameScript).task, valence >= 0);
            ActionLogThought.AddThought(context.agent, thought, valence);
            Stop(true);
        }

        /// <summary>
        /// Maps a task id to its OK or Fail thought. After-event tasks map to Noop either way, so
        /// they add a thought with no named reason.
        /// </summary>
        private PeepThought FindThought(string task, bool positive)
        {
            if (positive)
            {
                switch(task)
                {
                    case "go-get-coffee": return PeepThought.FindCoffeeOK;
                    case "go-get-breakfast": return PeepThought.FindBreakfastOK;
                    case "go-get-lunch": return PeepThought.FindLunchOK;
                    case "go-get-dinner": return PeepThought.FindDinnerOK;
                    case "go-get-drink": return PeepThought.FindBarOK;
                    case "go-visit-retail": return PeepThought.VisitRetailOK;
                    case "go-visit-casino": return PeepThought.VisitCasinoOK;
                    case "go-visit-restaurant-afterevent": return PeepThought.Noop;
                    case "go-visit-casino-afterevent": return PeepThought.Noop;
                    case "go-visit-retail-afterevent": return PeepThought.Noop;
                    case "go-visit-pub-afterevent": return PeepThought.Noop;
                }
            }
            else
            {
                switch (task)
                {
                    case "go-get-coffee": return PeepThought.FindCoffeeFail;
                    case "go-get-breakfast": return PeepThought.FindBreakfastFail;
                    case "go-get-lunch": return PeepThought.FindLunchFail;
                    case "go-get-dinner": return PeepThought.FindDinnerFail;
                    case "go-get-drink": return PeepThought.FindBarFail;
                    case "go-visit-retail": return PeepThought.VisitRetailFail;
                    case "go-visit-casino": return PeepThought.VisitCasinoFail;
                    case "go-visit-restaurant-afterevent": return PeepThought.Noop;
                    case "go-visit-casino-afterevent": return PeepThought.Noop;
                    case "go-visit-retail-afterevent": return PeepThought.Noop;
                    case "go-visit-pub-afterevent": return PeepThought.Noop;
                }
            }

            // Unknown tasks log a warning and fall back to Noop instead of throwing.
            Logger.Warning($"Called action-log-task-thought from unexpected task {task}");
            return PeepThought.Noop;
        }
    }
}
