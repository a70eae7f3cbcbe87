using Game.Session;

namespace Game.AI.Actions
{
    public class ActionMaybeGenerateBuzz : GameAction
    {
        public bool happy;

        public ActionMaybeGenerateBuzz()
        {
        }

        public override GameAction Clone()
        {
            ActionMaybeGenerateBuzz newAction = new ActionMaybeGenerateBuzz();
            newAction.happy = happy;
            return newAction;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // A missing target or one without a tokens component skips buzz, yet the action still
            // succeeds.
            var target = Game.ctx.entityman.Find(context.targetid);
            if (target != null && target.components.tokens != null)
            {
                target.components.tokens.MaybeGenerateBuzz(context.agent, happy);
            }
            Stop(true);
        }
    }
}
