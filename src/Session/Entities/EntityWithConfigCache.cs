using System.Collections.Generic;
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Entities
{
	/// <summary>
	/// Entity set that only changes for entities whose config of type C is non-null.
	/// </summary>
	public class EntityWithConfigCache<C> : HashSet<Entity> where C : BaseConfig
	{
		public bool AddIfConfigPresent(Entity e, C config)
		{
			// A null config adds nothing and returns false, as does an entity already present.
			return config != null && base.Add(e);
		}
		
		public bool RemoveIfConfigPresent(Entity e, C config)
		{
			return config != null && base.Remove(e);
		}
	}
}
