/*
 * Marks how an entity affects pathing, such as stairs, elevators, residential access or a blocker.
 */
namespace Game.Session.Entities.Config
{
	public enum PathModType
	{
		None,
		Stairs,
		Escalator,
		Elevator,
		Residential,
		Blocker,
		ElevatorWide
	}
}
