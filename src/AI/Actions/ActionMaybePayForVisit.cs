using Game.Session;

namespace Game.AI.Actions
{
    public class ActionMaybePayForVisit : GameAction
    {
        public ActionMaybePayForVisit()
        {
        }

        public override GameAction Clone()
        {
            return new ActionMaybePayForVisit();
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            var target = Game.ctx.entityman.Find(context.targetid);
            // One visit can charge both service and eventspace payments if the target has both
            // components; a missing target pays nothing.
            if (target != null)
            {
                // Pay out for stuff. 
                if (target.components.service != null)
                {
                    target.components.service.PayForVisit(context.agent);
                }
                if (target.components.eventspace != null)
                {
                    target.components.eventspace.PayToAttend(context.agent);
                }
            }
            Stop(true);
        }
    }
}
