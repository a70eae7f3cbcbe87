/*
 * Pool of reusable objects: Allocate hands out a freed object or a new one, Free resets the object
 * and keeps it for the next Allocate, Release drops everything kept. Not thread-safe.
 */
using System.Collections.Generic;

namespace MideTra.Utils
{
	public class ObjectPool<T> where T : class, IObjectPoolElement, new()
	{
		private Stack<T> _free = new Stack<T>();

		public void Initialize()
		{
			_free = new Stack<T>();
		}

		public T Allocate()
		{
			return _free.Count > 0 ? _free.Pop() : new T();
		}

		public void Free(T element)
		{
			element.Reset();
			_free.Push(element);
		}

		public void Release()
		{
			_free.Clear();
		}
	}
}
