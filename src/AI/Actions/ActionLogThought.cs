using Game.Services;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.UI.Session.Ada;
using UnityEngine;

namespace Game.AI.Actions
{
    /// <summary>Log a thought for the performer.</summary>
    public class ActionLogThought : GameAction
    {
        public PeepThought thought;
        public float valence;

        public ActionLogThought()
        {
        }

        public override GameAction Clone()
        {
            ActionLogThought newAction = new ActionLogThought();
            newAction.thought = thought;
            newAction.valence = valence;
            return newAction;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            AddThought(context.agent, thought, valence);
            Stop(true);
        }
        
        /// <summary>Adds a thought to the given agent.</summary>
        public static void AddThought(Entity agent, PeepThought thought, float valence)
        {
            // The cheat overrides any valence, so every thought turns positive.
            if (Game.serv.globals.settings.cheats.forcehappy)
            {
                valence = 1;
            }
            PeepData peepData = agent.data.peep;
            // Happiness is read before and after so the hint fires only on the update that crosses
            // the bad threshold.
            float before = peepData.happiness.current;
            peepData.AddThought(thought, valence);
            // The workplace satisfaction is refreshed so it includes this thought.
            Entity workplace = agent.components.peep.FindWorkplace();
            if (workplace != null)
            {
                workplace.components.unit.UpdateSatisfaction(true);
            }
            // notify hotel system
            if (agent.config.peep.isHotelGuest)
            {
                Game.ctx.sim.hotel.OnHotelGuestLoggedThought(agent, thought, valence);
            }

            float after = peepData.happiness.current;

            // Auto-dialog on thought change
            if (before > PeepConstants.HappinessBad && after <= PeepConstants.HappinessBad)
            {
                global::Game.UI.Session.OneTimeHintUtil.ShowHint("hints.peep.upset", ()=>
                {
                    AdaReport.Show(AdaReport.Type.PeepFeedback);
                });
            }

            // Flyout on negative thought
            if (valence < 0)
            {
                WorldPos endpos = (WorldPos)agent.components.sprite.GetAnimationPosition();
                // Lifts the flyout half a cell above the sprite's animation position.
                endpos.y = endpos.y + Grid.CELLSIZE.y * 0.5f;
                Game.ctx.hud.flyouts.MakeSimpleTextFlyout(endpos, Loc.Get("ui.peep.flyout"), Color.white, 1f, 30f);

                if (thought == PeepThought.TooManyStairs || thought == PeepThought.TooManyEscalators)
                {
                    global::Game.UI.Session.OneTimeHintUtil.ShowHint("hints.peep.stairs", agent.components.placement.GetGridPosition());
                }
            }
        }
    }
}
