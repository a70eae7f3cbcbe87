using System;
using UnityEngine;

namespace Game.Session.Entities.Config
{
	/// <summary>
	/// Base for every per-entity config section; each subclass names its matching component type.
	/// </summary>
	public class BaseConfig : ScriptableObject
	{
        /// <returns>The component type this BaseConfig corresponds with (for expand-on-demand).</returns>
        public virtual Type GetComponentType()
        {
            // Subclasses must override this, or the lookup throws.
            throw new NotImplementedException("GetComponentType not implemented by config:" + this);
        }
    }
}
