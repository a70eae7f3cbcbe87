/*
 * Adds value when the unit's trash result for the configured trash type failed, and adds nothing
 * otherwise. The reason it reports depends on the trash type.
 */
using Game.Session.Entities;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class TrashDeliveryModifier : ISmartValueModifier, ISatisfactionModifier
    {
        public TrashType type;
        public float value;
        public float Apply(float baseValue, Entity e)
        {
            float delta = e.components.unit.DidTrashResultFail(type) ?
                value : 0.0f;
            return baseValue + delta;
        }

        public SatisfactionReason GetReason()
        {
            switch(type)
            {
            case TrashType.Trash: return SatisfactionReason.ReasonTrashBin;
            case TrashType.Recycling: return SatisfactionReason.ReasonRecyclingBin;
            }
            // Trash types other than Trash and Recycling report the trash-bin reason.
            return SatisfactionReason.ReasonTrashBin;
        }
    }
}
