/*
 * Meeting record: its status, day, daily time window and how many remain to spawn.
 */
using Game.Session.Entities.Config;

namespace Game.Session.Entities.Data
{
	public struct MeetingInfo
	{
		public MeetingStatus status;
		public int day;
		public DailyInterval time;
		public int lefttospawn;
	}
}
