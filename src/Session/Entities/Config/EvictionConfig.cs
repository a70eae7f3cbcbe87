/*
 * Eviction cost settings as smart values: a base fee and a rent percentage.
 */
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
	public struct EvictionConfig
	{
		public SmartValueConfig basefee;
		public SmartValueConfig rentpercent;
	}
}
