/*
 * Adds the mapped value for a location's grid row, pos.y, and returns the base unchanged when the
 * mapping is empty.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class FloorHeightModifier : FloatMapper, ILocationBasedModifier
    {
        public float Apply(float baseValue, GridPos pos, EntityTemplate template)
        {
            if(IsEmpty) return baseValue;
            return baseValue + Eval(pos.y);
        }
    }
}
