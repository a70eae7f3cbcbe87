using MideTra.Util;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using UnityEngine;

namespace Game.Session.Entities
{
	public class Entity
	{
		public Listeners<EntityEventType> events;
		public GameObject go;
		public EntityTemplate config;
		public Components.EntityComponents components;
		public EntityData data;

		/// <summary>
		/// An entity counts as initialized once data is set, and as destroyed once events is null.
		/// </summary>
		public bool initialized => data != null;

		public bool attached => go != null;

		public bool enabled
		{
			get => data != null && data.ident.enabled;
			// Throws if data is null; listeners always hear ENABLED or DISABLED, even when the
			// value is unchanged.
			set { data.ident.enabled = value; events.Invoke(value ? EntityEventType.EntityEnabled : EntityEventType.EntityDisabled); }
		}

		public bool destroyed => events == null;

		/// <summary>
		/// Falls back to 0 when data is not yet set.
		/// </summary>
		public int id => data?.ident.id ?? 0;

		public string GetUniqueName()
		{
			string suffix = "_" + id;
			return config.template + ":" + suffix;
		}

		public override string ToString()
		{
			return "[Entity name=" + GetUniqueName() + "]";
		}
	}
}
