using Game.Session.Sim;
using MideTra.Utils;

namespace Game.Session.Entities.Data {
	/// <summary>
	/// Pooled; Reset must clear every field so a reused instance carries nothing over.
	/// </summary>
	public class ServiceRequestData:IObjectPoolElement {
		public static readonly ObjectPool<ServiceRequestData> pool = new ObjectPool<ServiceRequestData>();
        static ServiceRequestData()
        {
		    pool.Initialize();
        }
        public SupportTaskType type;
		public float lastcheck;
		public float start;
		public float timeout;
		public float killtime;
		public float failurepenalty;
		public void Reset() {
            type = SupportTaskType.None;
			lastcheck = 0;
			start = 0;
			timeout = 0;
			killtime = 0;
			failurepenalty = 0;
		}

		public void Set(SupportTaskType type, float start, float timeout, float killtime, float failurepenalty) {
			this.type = type;
			this.start = start;
			// lastcheck starts at the start time.
			this.lastcheck = start;
			this.timeout = timeout;
			this.killtime = killtime;
			this.failurepenalty = failurepenalty;
		}
	}
}
