using Assets.Code.Music;
using Game.Session.Entities.Config;
using Game.Systems.Requirements;
using Game.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Services.Settings
{
	
	/// <summary>
	/// Build menu layout: main ribbon groups and the sub-ribbons they open.
	/// </summary>
	public class UISettings
	{
		public List<UIBuildGroup> mainribbon;
		public List<UIBuildCategory> subribbons;
	}

	public class UIBuildCategory
	{
		public string id;
		public List<UIBuildCategoryTab> tabs;
	}

	public class UIBuildCategoryTab
	{
		public string id;
		public string tabname;
		public string tabmouseover;
		public string tabheader;
		public string tabcallback;
		public List<UIBuildElementDef> elements;
		public GameStateRequirements visreqs = new GameStateRequirements();
	}

	public class UIBuildGroup
	{
		public List<UIBuildElementDef> group;
	}

	/// <summary>
	/// One build menu element; values holds positional action arguments read with GetActionArg.
	/// </summary>
	[System.Serializable]
	public class UIBuildElementDef
	{
		public UIBuildElementType type;
		public string locname;
		public string mouseover;
		public int width;
		public UIBuildElementAction action;
		public GameStateRequirements visreqs = new GameStateRequirements();
		public GameStateRequirements reqs = new GameStateRequirements();
		public UIEffectType sfx = UIEffectType.ButtonClick;

		public List<string> values = new List<string>();

        /// <summary>
        /// Returns null when pos is past the end instead of throwing, so shorter value lists are
        /// allowed. A negative pos still throws.
        /// </summary>
        public string GetActionArg(int pos)
        {
            if (values.Count <= pos)
                return null;
            return values[pos];
        }

		/// <summary>
		/// True for both plain buttons and preview buttons.
		/// </summary>
		public bool IsButton
		{
			get {
				return type == UIBuildElementType.Button || type == UIBuildElementType.ButtonPreview;
			}
		}
	}
}
