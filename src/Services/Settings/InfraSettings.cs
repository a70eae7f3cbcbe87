using Game.Session.Board;
using Game.Systems.Values;
using System.Collections.Generic;

namespace Game.Services.Settings
{
	/// <summary>
	/// Infrastructure overlay tuning, with one pipe definition per range type.
	/// </summary>
	public class InfraSettings
	{
		public string overlayprefab;
		public List<InfraPipeDefinition> pipes = new List<InfraPipeDefinition>();

		/// <summary>
		/// Returns the first pipe with that type, or null when none matches.
		/// </summary>
		public InfraPipeDefinition FindPipeDef(RangeType type)
		{
			for(int i=0, n=pipes.Count; i<n; ++i)
			{
				if (pipes[i].type == type)
					return pipes[i];
			}

			return null;
		}
	}

	/// <summary>
	/// Pipe look and build cost; thickness defaults to 1.
	/// </summary>
	public class InfraPipeDefinition
	{
		public RangeType type;
		public string prefabname;
		public float dx;
		public float dy;
		public float thickness = 1;
		public SmartValueConfig buildcost = new SmartValueConfig();
	}
}
