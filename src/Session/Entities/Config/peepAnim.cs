/*
 * Peep animation states for standing, walking, stairs, escalators, work, eating, shopping,
 * deliveries and mood cues, numbered implicitly from zero.
 */
namespace Game.Session.Entities.Config
{
	public enum PeepAnim
	{
		PeepDefault,
		PeepStandR,
		PeepStandL,
		PeepWalkR,
		PeepWalkL,
		PeepEat,
		PeepWorkR,
		PeepWorkL,
		PeepWorkF,
		PeepUnhappy,
		PeepWarning,
		PeepDoTask,
		PeepShop,
		PeepWorkB,
		PeepStairsR,
		PeepStairsL,
		PeepDeliverR,
		PeepDeliverL,
		PeepDeliverStairsR,
		PeepDeliverStairsL,
		PeepEscalatorR,
		PeepEscalatorL,
		PeepDeliverB
	}
}
