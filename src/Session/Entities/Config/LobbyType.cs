/*
 * Whether an entity uses default placement or sits in a lobby.
 */
namespace Game.Session.Entities.Config
{
	public enum LobbyType
	{
		Default,
		InLobby
	}
}
