using Game.Util;
using MideTra.Serializer;
using System;
using System.Collections.Generic;

namespace Game.Session
{
	/// <summary>
	/// Session managers are initialized with a SessionContext and released in turn. Each one lists
	/// the manager types it requires to be initialized before it.
	/// </summary>
	public abstract class BaseManager
	{
		public bool initialized { get; protected set; }
		public SessionContext ctx { get; protected set; }

		protected BaseManager() { }

		protected static T SubInit<M, T>(M manager, T submanager) where T: SubManager<M>
		{
			submanager.Initialize(manager);
			return submanager;
		}

		protected static T SubRelease<M, T>(M manager, T submanager) where T : SubManager<M>
		{
			submanager.Release();
			return submanager;
		}

		public virtual void Initialize(SessionContext ctx)
		{
			// initialized is set before the dependency check, so an exception thrown here still
			// leaves this manager marked as initialized.
			initialized = true;
			this.ctx = ctx;

			// Check to see if our dependencies are initialized
			foreach (var t in GetManagerDependencies())
			{
				// Every member of ctx whose type matches a dependency must hold an initialized
				// BaseManager, otherwise this throws.
				var members = TypeUtils.GetMembersByType(t, ctx);
				foreach (var member in members)
				{
					var value = TypeUtils.GetValue(member, ctx) as BaseManager;
					if (value == null || value.initialized == false)
						throw new Exception("Dependency " + member + " not initialized in " + this);
				}
			}
		}

        public virtual void Release()
		{
			ctx = null;
			initialized = false;
		}

		public virtual void Update()
		{
		}

		public abstract List<Type> GetManagerDependencies();
	}
}
