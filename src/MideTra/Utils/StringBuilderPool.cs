/*
 * Shared pool of StringBuilders: Allocate one, fill it, and ProduceValueAndFree returns its text
 * and takes the cleared builder back.
 */
using System.Collections.Generic;
using System.Text;

namespace MideTra.Utils
{
	public class StringBuilderPool
	{
		public static readonly StringBuilderPool Instance = new StringBuilderPool();

		private readonly Stack<StringBuilder> _free = new Stack<StringBuilder>();

		public StringBuilder Allocate()
		{
			return _free.Count > 0 ? _free.Pop() : new StringBuilder();
		}

		public string ProduceValueAndFree(StringBuilder builder)
		{
			string value = builder.ToString();
			builder.Clear();
			_free.Push(builder);
			return value;
		}
	}
}
