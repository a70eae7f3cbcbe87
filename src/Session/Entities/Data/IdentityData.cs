using MideTra.Math;

namespace Game.Session.Entities.Data {
	public class IdentityData {
		public int id;
		public Xorshift rng;
		public string modid;
		public bool enabled = true;

		/// <summary>
		/// Id zero marks an entity that is not valid.
		/// </summary>
		public bool isInvalid { get { return id == 0; } }
		public bool IsModEntity { get { return modid != null; } }
	}
}
