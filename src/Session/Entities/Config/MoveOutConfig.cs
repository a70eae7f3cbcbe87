/*
 * Move-out settings as smart values: a threshold and a daily probability.
 */
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
	public struct MoveOutConfig
	{
		public SmartValueConfig threshold;
		public SmartValueConfig dailyprob;
	}
}
