using Game.Session.Board;

namespace Game.Session.Entities.Data {
	public class PlacementData {
		public static readonly int INVALID_POS = -10000;
		public static readonly WorldPos INVALID_POS_VECTOR = new WorldPos(INVALID_POS, INVALID_POS);
		/// <summary>
		/// The invalid grid position is 0,0, which is also a real cell, so check invalidpos on
		/// worldpos instead.
		/// </summary>
		public static readonly GridPos INVALID_GRID_POS = new GridPos(0, 0);

		public bool inserted;
		public bool isbuilt;
		public bool broken;
		public WorldPos worldpos = INVALID_POS_VECTOR;
		public GridPos gridpos = INVALID_GRID_POS;

		public bool invalidpos { get {
			// Either coordinate at the sentinel counts as invalid.
			return worldpos.x == INVALID_POS || worldpos.y == INVALID_POS;
		}}
	}
}
