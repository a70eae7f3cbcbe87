/*
 * One peep memory item: a float exp, a prop string and its bool value.
 */
namespace Game.Session.Entities.Data
{
	public struct PeepMemoryEntry
	{
		public float exp;
		public string prop;
		public bool value;
	}
}
