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
    /// Logs one thought for each utility the room the peep stands in lacks, without logging it
    /// twice.
    /// </summary>
    public class ActionReactToHotelRoomUtilities : GameAction
    {
        public float valence = -1;

        public ActionReactToHotelRoomUtilities() { }
        
        public override GameAction Clone()
        {
            ActionReactToHotelRoomUtilities a = new ActionReactToHotelRoomUtilities();
            a.valence = this.valence;
            return a;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            GridPos p = context.agent.data.placement.gridpos;
            Entity hotelroom = Game.ctx.board.grid.FindEntityOrNull(p);
            // Skipped until infrastructure is initialized, so rooms aren't reported missing
            // utilities before they are computed.
            if (hotelroom != null
                && Game.ctx.sim.infra.IsInfrastructureInitialized
                && !hotelroom.components.unit.AreAllUtilityNeedsSatisfied())
            {
                hotelroom.components.unit.ForEachUtilityNotSatisfied(LogThought);
            }

            Stop(true);
        }

        private void LogThought(RangeType type)
        {
            PeepThought thought = PeepThought.Noop;
            switch(type)
            {
                case RangeType.UtilPower:
                    thought = PeepThought.HotelRoomMissingPower;
                    break;
                case RangeType.UtilPhone:
                    thought = PeepThought.HotelRoomMissingPhone;
                    break;
                case RangeType.UtilCable:
                    thought = PeepThought.HotelRoomMissingCable;
                    break;
                case RangeType.UtilWater:
                    thought = PeepThought.HotelRoomMissingWater;
                    break;
                case RangeType.UtilGas:
                    thought = PeepThought.HotelRoomMissingGas;
                    break;
                case RangeType.UtilHVAC:
                    thought = PeepThought.HotelRoomMissingHVAC;
                    break;
                // Range types not listed here log a warning and add no thought.
                default:
                    Logger.Warning("Unexpected range type: " + type);
                    break;
            };
            if (thought != PeepThought.Noop)
            {
                // Skipped when the peep already holds this thought, so repeated stays don't pile
                // up the same complaint.
                bool hasThought = context.agent.data.peep.HasThought(thought);
                if(!hasThought)
                {
                    ActionLogThought.AddThought(context.agent, thought, this.valence);
                }
            }
        }
    }
}
