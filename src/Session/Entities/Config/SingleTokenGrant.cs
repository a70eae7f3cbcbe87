/*
 * One token award: type, amount, hour of day, probability and a per-adult flag.
 */
using Game.Session.Sim;

namespace Game.Session.Entities.Config
{
	public struct SingleTokenGrant
	{
		public TokenType type;
		public int value;
		public int hourofday;
		public float probability;
		public bool peradult;
	}
}
