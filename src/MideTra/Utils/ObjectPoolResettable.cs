/*
 * Pool for objects that cannot implement IObjectPoolElement: Initialize supplies how to create an
 * object and how to reset one when it is freed. Otherwise it works like ObjectPool.
 */
using System;
using System.Collections.Generic;

namespace MideTra.Utils
{
	public class ObjectPoolResettable<T> where T : class
	{
		private Stack<T> _free = new Stack<T>();
		private Func<T> _create;
		private Action<T> _reset;

		public void Initialize(Func<T> create, Action<T> reset)
		{
			_free = new Stack<T>();
			_create = create;
			_reset = reset;
		}

		public T Allocate()
		{
			return _free.Count > 0 ? _free.Pop() : _create();
		}

		public void Free(T element)
		{
			_reset(element);
			_free.Push(element);
		}

		public void Release()
		{
			_free.Clear();
		}
	}
}
