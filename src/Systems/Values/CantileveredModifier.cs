/*
 * Adds the mapped value for the row when the cell directly below a position exists, has no floor
 * and is at row 0 or above.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class CantileveredModifier : FloatMapper, ILocationBasedModifier
    {
        public float Apply(float baseValue, GridPos pos, EntityTemplate template)
        {
            // If there is a gap between ground, then apply modifier
            GridCell below = Game.ctx.board.grid.FindGridCellOrNull(pos.Add(0, -1));
            // When no cell is found below, or the cell below has a floor, the value is left
            // unchanged.
            if(below != null && !below.hasFloor && below.pos.y >= 0) {
                return baseValue + Eval(pos.y);
            }
            return baseValue;
        }
    }
}
