/*
 * Lets one StringBuilder be reused by reading and clearing it in one call, and adds newlines only
 * after something has been written.
 */
using System.Text;

namespace Game.Util
{
	public static class StringBuilderExtensions
	{
		public static string ToStringAndReset(this StringBuilder sb)
		{
			string str = sb.ToString();
			sb.Length = 0;
			return str;
		}

		public static void AppendLinesIfNotEmpty(this StringBuilder sb, int count)
		{
			if (sb.Length > 0)
				for (int i = 0; i < count; i++)
					sb.AppendLine();
		}

		/// <summary>
		/// If both the builder and text are empty, no newlines are added.
		/// </summary>
		public static void AppendLine(this StringBuilder sb, string text, int countNewlines)
		{
			sb.Append(text);
			sb.AppendLinesIfNotEmpty( countNewlines );
		}
	}
}
