using Game.Components;
using Game.Session;
using UnityEngine;

namespace Game.AI.Actions
{
    /// <summary>Change the visibility of the performer.</summary>
    public class ActionChangeVisibility : GameAction
    {
        public bool visible = true;

        public ActionChangeVisibility()
        {
        }

        public ActionChangeVisibility(bool visible)
        {
            this.visible = visible;
        }

        public override GameAction Clone()
        {
            ActionChangeVisibility newAction = new ActionChangeVisibility();
            newAction.visible = visible;
            return newAction;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // Peep agents take this branch; anything else falls through to the sprite and so needs
            // a sprite component.
            if (agent.components.peep != null)
            {
                agent.components.peep.SetPeepAndCartVisibility(VisibilityConstraint.Navigation, visible);
            }
            else
            {
                agent.components.sprite.SetVisibility(VisibilityConstraint.Navigation, visible);
            }
            // Finishes in the same call that starts it, so the script never spends a tick on this
            // action; peeps get the cart-aware setter, other agents only their sprite.
            Stop(true);
        }
    }
}
