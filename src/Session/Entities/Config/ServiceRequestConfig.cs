/*
 * Service request a tenant may raise: task type, spawn probability, work and timeout hours,
 * timeout effect and allowed spawn window.
 */
using Game.Session.Sim;

namespace Game.Session.Entities.Config
{
	public struct ServiceRequestConfig
	{
		public SupportTaskType tasktype;
		public float probability;
		public float workhours;
		public float timeouthours;
		public float timeouteffect;
		public bool businesshoursonly;
		public DailyInterval taskspawnhours;
	}
}
