using System;
using System.Collections.Generic;
using Game.UI.MouseOvers;
using Game.Util;
using Game.Systems.Events;
using Game.Session.Board;
using Game.Services.Settings;

namespace Game.UI.Session.HUD {
	public static class BuildRibbonTabCallbacks {

		public const string UTILWATER	= "utilwater";
		public const string UTILGAS		= "utilgas";
		public const string UTILPOWER	= "utilpower";
		public const string UTILPHONE	= "utilphone";
		public const string UTILCABLE	= "utilcable";
		public const string UTILHVAC = "utilhvac";
		public static readonly Dictionary<string, Action> showcallbacks;
		public static readonly Dictionary<string, Action> hidecallbacks;

		/// <summary>
		/// Tabs without a tabcallback do nothing; an unknown name only logs a warning.
		/// </summary>
		public static void ProcessTabCallback(UIBuildCategoryTab tab, bool show) {
			if ( tab == null || tab.tabcallback == null )
				return;
			// XXX get rid of casing, as of bug 34557
			var cb = DictionaryUtil.FindOrNull(show ? showcallbacks : hidecallbacks, tab.tabcallback);
			if ( cb == null ) {
				Logger.Warning($"Unknown hud tab callback: {tab.tabcallback}, show = {show}");
				return;
			}
			cb();
		}

		/// <summary>
		/// Both set and clear are keyed on the new-build HUD, so hiding clears only the override it
		/// set, whatever the type.
		/// </summary>
		static void ShowOverride(RangeType type, bool show) {
			if ( show )
				Game.ctx.sim.infra.display.SetPipeOverride(Game.ctx.hud.newbuild, type);
			else
				Game.ctx.sim.infra.display.ClearPipeOverride(Game.ctx.hud.newbuild);
		}

		/// <summary>
		/// Every utility key needs an entry in both tables, or a tab could show an overlay it never
		/// hides.
		/// </summary>
		static BuildRibbonTabCallbacks() {
			showcallbacks = new Dictionary<string, Action> {
				{ UTILPOWER, () => ShowOverride(RangeType.UtilPower, true) },
				{ UTILPHONE, () => ShowOverride(RangeType.UtilPhone, true) },
				{ UTILCABLE, () => ShowOverride(RangeType.UtilCable, true) },
				{ UTILWATER, () => ShowOverride(RangeType.UtilWater, true) },
				{ UTILGAS, () => ShowOverride(RangeType.UtilGas, true) },
				{ UTILHVAC, () => ShowOverride(RangeType.UtilHVAC, true) },
			};
			hidecallbacks = new Dictionary<string, Action> {
				{ UTILPOWER, () => ShowOverride(RangeType.UtilPower, false) },
				{ UTILPHONE, () => ShowOverride(RangeType.UtilPhone, false) },
				{ UTILCABLE, () => ShowOverride(RangeType.UtilCable, false) },
				{ UTILWATER, () => ShowOverride(RangeType.UtilWater, false) },
				{ UTILGAS, () => ShowOverride(RangeType.UtilGas, false) },
				{ UTILHVAC, () => ShowOverride(RangeType.UtilHVAC, false) },
			};
		}
	}
}
