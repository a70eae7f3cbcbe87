namespace Game.Session.Entities.Data {
	public class MarqueeData {
		/// <summary>
		/// Holds the player's message for the marquee.
		/// </summary>
		public string playermessage;
	}
}
