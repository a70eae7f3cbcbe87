namespace Game.Session.Sim
{
	/// <summary>
	/// Asks a spawner for one visitor of a template headed to the target entity; eventid is set
	/// for event attendees and 0 otherwise.
	/// </summary>
	public class VisitorSpawnRequest
	{
		public int targetid;
		public string template;
		public int eventid;

		public VisitorSpawnRequest()
		{
		}

		public VisitorSpawnRequest(int targetid, string template, int eventid = 0)
		{
			this.targetid = targetid;
			this.template = template;
			this.eventid = eventid;
		}
	}
}
