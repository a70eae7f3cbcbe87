/*
 * Documentation flag set; All is 0x03, the bitwise union of Lisp 0x01 and CS 0x02.
 */
using System;

namespace Prolog
{
	[Flags]
	public enum DocumentationTypes
	{
		Lisp = 0x01,
		CS = 0x02,
		All = 0x03,
	}
}
