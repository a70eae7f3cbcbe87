using System;
using MideTra.AI;
using UnityEngine;
using Game.UI;
using Game.UI.Session.Tutorial;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Services;
using Game.Services.Settings;
using Game.Util;

namespace Game.AI.Actions.Tutorial
{
	public class TutShowArrow : GameAction
	{
		public TutorialArrow.Type type;
		public Vector2 offset = new Vector2();
		
		public string uiname = null;
		public GridPosF pos = new GridPosF();

		public TutShowArrow()
		{
			
		}

		override public GameAction Clone()
		{
			var newaction = new TutShowArrow();
			newaction.type = type;
			newaction.offset = offset;
			
			newaction.uiname = uiname;
			newaction.pos = pos;
			
			return newaction;
		}
		
		override internal void OnStarted()
		{
			base.OnStarted();
			
			// Only one arrow shows at a time; any old one is hidden first.
			if (Game.serv.tutorial.IsShowingArrow) {
				Game.serv.tutorial.HideArrow();
			}
			
			// uiname takes priority over pos. A pos equal to the default GridPosF is treated as
			// unset, so with neither set no arrow is shown.
			if (uiname != null) {
				Game.serv.tutorial.ShowArrowOnUI(type, offset, FindUIElementNamed(uiname));
			} else if (!pos.Equals(new GridPosF())) {
				var worldpos = pos.ToWorldPos();
				// The world position is captured once, so the arrow does not follow later changes
				// to pos.
				Game.serv.tutorial.ShowArrowInWorld(type, () => worldpos);
			}
			
			Stop(true);
		}
		
		private GameObject FindParent()
		{
			return uiname == null ? null : FindUIElementNamed(uiname);
		}
		
		private static GameObject FindUIElementNamed(string name)
		{
			var canvas = UIUtil.FindCanvas();
			var child = UIUtil.FindChild(canvas.transform, name, true);
			return child == null ? null : child.gameObject;
		}
	}
}
