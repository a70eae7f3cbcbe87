/*
 * Static hooks for localization and printing; each is null until assigned, and invoking one then
 * throws NullReferenceException.
 */
using System;
using System.Collections.Generic;

namespace Prolog
{
	public static class HighriseInterop
	{
		public static Func<List<object>, string> LocCallback;
		public static Action<string, bool> PrintCallback;
		public static Action<List<object>, bool> PrintLocCallback;
		public static Action<List<object>, bool> PrintColumnsCallback;
	}
}
