namespace Game.Session.Entities.Data {
	public class PathData {
		/// <summary>
		/// Tracks the current and requested open state separately.
		/// </summary>
		public bool open;
		public bool openrequested;
	}
}
