using Game.Session.Entities.Config;
namespace Game.Session.Entities.Data {
	/// <summary>
	/// Essentially BC stub, such that land/relocation don't null pointer. 
	/// Will hold data for city halls/mayoral offices/courthouses in the future
	/// </summary>
	public class CivicData{
        public MeetingInfo meeting;

		public bool IsMeetingScheduledOrStarted() {
            // meeting is a struct field, so a default CivicData reads as status None, not null.
            return meeting.status == MeetingStatus.Scheduled || meeting.status == MeetingStatus.Started;
		}
		public void SetMeetingTime(int day,float starthour, float durationhours, int visitors) {
			meeting.status = MeetingStatus.Scheduled;
			meeting.day = day;
            meeting.time = DailyInterval.FromStartAndDuration(starthour, durationhours);
			meeting.lefttospawn = visitors;
		}
		public void MarkMeetingAsStarted() {
			meeting.status = MeetingStatus.Started;
		}
		public void MarkMeetingAsFinished() {
			// Clears day, time and the spawn count so a finished meeting leaves nothing to spawn.
			meeting.status = MeetingStatus.Finished;
			meeting.day = 0;
			meeting.time = new DailyInterval {
				from = 0, 
				to = 0
			};
			meeting.lefttospawn = 0;
		}
		public void ResetMeetingState() {
			// Only the status is reset; day, time and the count are kept.
			meeting.status = MeetingStatus.None;
		}
	}
}
