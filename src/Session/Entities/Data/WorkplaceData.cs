using System.Collections.Generic;
using Game.Session.Sim;

namespace Game.Session.Entities.Data
{
	/// <summary>
	/// Worker list for a workplace, created empty so it is never null on construction.
	/// </summary>
	public class WorkplaceData
	{
		public List<WorkerInstance> workers = new List<WorkerInstance>();
	}
}
