using Game.Session.Board;
using MideTra.Math;

namespace Game.Services.Settings
{
	/// <summary>
	/// Sizes for one board: overall board bounds, buildable lot bounds and lot caps, each created
	/// empty so a definition that omits them still has an object.
	/// </summary>
	public class BoardSettings
	{
		public BoardBoundaries board = new BoardBoundaries();
		public LotBoundaries lot = new LotBoundaries();
		public LotCaps caps = new LotCaps();
	}

	/// <summary>
	/// Upper limits applied to the lot, read from tuning data.
	/// </summary>
	public class LotCaps
	{
		public int floorspacemax;
		public int plazaupgradetiles;
	}
}
