using UnityEngine;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Services.Settings;

namespace Game.AI.Actions
{
    /// <summary>
    /// Rolls against probability, then logs a grime thought when the unit's grime exceeds the
    /// threshold.
    /// </summary>
    public class ActionReactToGrime : GameAction
    {
        public float grimethreshold;
        public int unitid;
        public float probability = 1f;
        public float multiplier = -1;

        public ActionReactToGrime() { }

        public override GameAction Clone()
        {
            ActionReactToGrime a = new ActionReactToGrime();
            a.grimethreshold = this.grimethreshold;
            a.probability = this.probability;
            a.unitid = this.unitid;
            a.multiplier = this.multiplier;
            return a;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            float roll = this.agent.data.ident.rng.GenerateFloat();
            // With probability 1 the check always runs, since the roll is below 1.
            if (roll < this.probability)
            {
                Entity unit = null;
                if (unitid != 0)
                {
                    // Explicit unit - e.g. driver.
                    unit = Game.ctx.entityman.Find(unitid);
                }
                else 
                {
                    // Current unit only.
                    GridPos p = context.agent.data.placement.gridpos;
                    unit = Game.ctx.board.grid.FindEntityOrNull(p);
                }

                // Rubble and other entities without a unit have no grime.
                if (unit != null && unit.data.unit != null)
                {
                    float grime = unit.data.unit.grime;
                    if (grime > grimethreshold)
                    {
                        // The default multiplier of -1 makes more grime a stronger negative
                        // thought, e.g. grime 0.6 gives -0.6.
                        float valence = grime * multiplier;
                        ActionLogThought.AddThought(context.agent, PeepThought.TooMuchGrime, valence);
                    }
                }
            }

            Stop(true);
        }
    }
}
