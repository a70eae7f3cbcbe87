/*
 * Core modifier contract: transform a base value for a given entity.
 */
using Game.Session.Entities;

namespace Game.Systems.Values
{
	public interface ISmartValueModifier
	{
		float Apply(float baseValue, Entity e);
    }
}
