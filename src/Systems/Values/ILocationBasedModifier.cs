/*
 * Modifier that adjusts a base value by grid position and template.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;

namespace Game.Systems.Values
{
	public interface ILocationBasedModifier
	{
		float Apply(float baseValue, GridPos pos, EntityTemplate template);
	}
}
