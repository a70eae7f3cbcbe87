using System;
using System.Text;
using Game.Util;

namespace Game.Session.Sim {
	public static class SupportTaskUtil {
		private static string EnumToString(SupportTaskType reason) {
			return _enumcache.ToCachedString(reason);
		}

		/// <summary>
		/// Builds keys of the form "ui.needs." plus the lowercased enum name; the shared builder
		/// makes this main-thread only and not reentrant.
		/// </summary>
		public static string GetExplanationStringKey(SupportTaskType reason) {
			tmp_sb.Append("ui.needs.");
			tmp_sb.Append(EnumToString(reason));
			return tmp_sb.ToStringAndReset();
		}

		public static string GetDescStringKey(SupportTaskType reason) {
			tmp_sb.Append("ui.descr.");
			tmp_sb.Append(EnumToString(reason));
			return tmp_sb.ToStringAndReset();
		}

		/// <summary>
		/// Names are cached per enum value, so Enum.GetName and the lowercasing run once per value
		/// rather than on every lookup.
		/// </summary>
		private static ItemToNameCache<SupportTaskType> _enumcache = new ItemToNameCache<SupportTaskType>(
			type => (int)type,
			type => Enum.GetName(typeof(SupportTaskType), type).ToLowerInvariant()
		);

		private static StringBuilder tmp_sb = new StringBuilder();
	}
}
