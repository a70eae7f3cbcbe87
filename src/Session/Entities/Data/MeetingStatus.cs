/*
 * Meeting lifecycle stages, from None through Scheduled and Started to Finished.
 */
namespace Game.Session.Entities.Data
{
	public enum MeetingStatus
	{
		None,
		Scheduled,
		Started,
		Finished
	}
}
