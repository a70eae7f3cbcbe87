/*
 * Modifier that maps a base value to an adjusted value from game state.
 */
using Game.Session.Entities;

namespace Game.Systems.Values
{
	public interface IGameStateModifier
	{
		float Apply(float baseValue);
	}
}
