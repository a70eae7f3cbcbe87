/*
 * Stack that tells its elements where they stand. Only the top element is active:
 * - Push: the old top gets OnDeactivated, then the new element OnPushed(stack) and OnActivated.
 * - Pop: the top gets OnDeactivated and OnPopped, then the element below gets OnActivated.
 * - Clear: the top gets OnDeactivated, then every element OnPopped from the top down.
 * An element may push or pop from inside these calls; each call is the last step of its operation.
 */
using System.Collections.Generic;

namespace MideTra.Collections
{
	public class SmartStack<T> where T : ISmartStackElement
	{
		private readonly List<T> _elements = new List<T>();

		public int Count
		{
			get { return _elements.Count; }
		}

		/// <summary>
		/// The top element, or the default (null) when the stack is empty.
		/// </summary>
		public T Peek()
		{
			return _elements.Count > 0 ? _elements[_elements.Count - 1] : default(T);
		}

		public void Push(T element)
		{
			if (_elements.Count > 0)
			{
				Peek().OnDeactivated();
			}
			_elements.Add(element);
			element.OnPushed(this);
			element.OnActivated();
		}

		/// <summary>
		/// Returns the removed element, or the default (null) when the stack is empty.
		/// </summary>
		public T Pop()
		{
			if (_elements.Count == 0)
			{
				return default(T);
			}
			T top = Peek();
			top.OnDeactivated();
			_elements.RemoveAt(_elements.Count - 1);
			top.OnPopped();
			if (_elements.Count > 0)
			{
				Peek().OnActivated();
			}
			return top;
		}

		public void Clear()
		{
			if (_elements.Count > 0)
			{
				Peek().OnDeactivated();
			}
			while (_elements.Count > 0)
			{
				T top = Peek();
				_elements.RemoveAt(_elements.Count - 1);
				top.OnPopped();
			}
		}
	}
}
