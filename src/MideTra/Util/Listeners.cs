/*
 * Ordered multicast lists: Invoke calls the handlers in the order they were added. Invoke runs
 * over a snapshot taken when the list last changed, so a handler may add or remove handlers
 * (itself included) while an Invoke is running; the change applies from the next Invoke.
 * Removing a handler that is not there does nothing.
 */
using System;
using System.Collections.Generic;

namespace MideTra.Util
{
	public abstract class ListenersBase<THandler> where THandler : Delegate
	{
		private readonly List<THandler> _handlers = new List<THandler>();
		private THandler[] _snapshot;

		public void Add(THandler handler)
		{
			_handlers.Add(handler);
			_snapshot = null;
		}

		public void Remove(THandler handler)
		{
			if (_handlers.Remove(handler))
			{
				_snapshot = null;
			}
		}

		public void Clear()
		{
			_handlers.Clear();
			_snapshot = null;
		}

		protected THandler[] Snapshot
		{
			get
			{
				if (_snapshot == null)
				{
					_snapshot = _handlers.ToArray();
				}
				return _snapshot;
			}
		}
	}

	public class Listeners : ListenersBase<Action>
	{
		public void Invoke()
		{
			foreach (var handler in Snapshot)
			{
				handler();
			}
		}
	}

	public class Listeners<T1> : ListenersBase<Action<T1>>
	{
		public void Invoke(T1 arg1)
		{
			foreach (var handler in Snapshot)
			{
				handler(arg1);
			}
		}
	}

	public class Listeners<T1, T2> : ListenersBase<Action<T1, T2>>
	{
		public void Invoke(T1 arg1, T2 arg2)
		{
			foreach (var handler in Snapshot)
			{
				handler(arg1, arg2);
			}
		}
	}

	public class Listeners<T1, T2, T3> : ListenersBase<Action<T1, T2, T3>>
	{
		public void Invoke(T1 arg1, T2 arg2, T3 arg3)
		{
			foreach (var handler in Snapshot)
			{
				handler(arg1, arg2, arg3);
			}
		}
	}
}
