using System;
using Game.Services.Filesystem;
using Game.Services.Platform;
using Game.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Util;

namespace Game.UI {

	/// <summary>
	/// Static state shared by every menu showing backgrounds; Default is always at index 0.
	/// </summary>
	public static class MenuBackgroundUtil {
		public static List<GamePreferences.MenuTheme> menuthemes = new List<GamePreferences.MenuTheme> { GamePreferences.MenuTheme.Default };
		public static bool HasMultipleBackgrounds { get { return menuthemes.Count > 1; } }

		public static int currentIndex = 0;

		public static void Initialize() {
			// The index is not reset, so it must stay below the new count; a list shrunk to one
			// entry while the index is 1 would throw.
			menuthemes = new List<GamePreferences.MenuTheme> { GamePreferences.MenuTheme.Default };

			foreach( var pack in Game.serv.platform.FindAllInstalledPacks() ) {
				switch( pack ) {
					case PackID.Preorder:
						menuthemes.Add(GamePreferences.MenuTheme.Preorder); break;
					case PackID.EP1:
						menuthemes.Add(GamePreferences.MenuTheme.EP1); break;
				}
			}
		}

		public static string ImageNameForTheme(GamePreferences.MenuTheme theme) {
			switch (theme) {
				case GamePreferences.MenuTheme.Default: return "Background";
				case GamePreferences.MenuTheme.Preorder: return "Preorder";
				case GamePreferences.MenuTheme.EP1: return "Vegas";
				default:
					Logger.Warning("Unexpected theme id: " + theme);
					// Unknown themes fall back to the default image after a warning.
					return "Background";
			}
		}

		public static void ShowBackgroundImage(GameObject container) {
			var theme = menuthemes[currentIndex];

			var imageName = ImageNameForTheme(theme);
			UIUtil.ShowOnlyNamedChild(container, imageName);
		}

		public static void SwitchToNextBackgroundImage() {
			// Wraps around, e.g. with 3 themes index 2 goes to 0.
			currentIndex = (currentIndex + 1) % menuthemes.Count;
		}

		public static string MakeImageRotatorTextLabel() {
			var range = Enumerable.Range(0, menuthemes.Count);

			// One sprite per theme, with a different sprite marking the current one.
			var items = range.Select(i => ((i != currentIndex) ? "<sprite=148>" : "<sprite=149>")).ToArray();
			return string.Join("   ", items);
		}
	}
}
