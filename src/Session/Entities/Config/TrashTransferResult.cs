/*
 * Outcome of moving trash into units: success, every unit full, or none available.
 */
namespace Game.Session.Entities.Config
{
	public enum TrashTransferResult
	{
		Ok,
		AllUnitsFull,
		NoUnitsAvailable
	}
}
