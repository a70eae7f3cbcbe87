using System;
using System.Linq;
using System.Text;
using Game.Data;
using Game.Data.Plot;
using Game.UI.MouseOvers;
using Game.Models;
using Game.Util;
using Game.Input;
using Game.Modes;
using Game.Systems.Events;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Services.Settings;
using Assets.Code.Music;
using Game.Session.Entities.Config;
using Ext.Xml;
using Game.Services;
using Transform = UnityEngine.Transform;
using Object = UnityEngine.Object;
using Game.Session.Input;

namespace Game.UI.Session.HUD {
	/// <summary>
	/// Marker component on a ribbon button; Template holds a template name for the button.
	/// </summary>
	public class BuildRibbonButton : MonoBehaviour {
		public string Template;
	}


	// XXX if you ever want to mark the button in the design mouseover you'd need to inherit from entitymouseover
	public class BuildRibbonMouseover : BaseMouseOver {
		private StringBuilder _sb = new StringBuilder();

		public BuildButtonContext GetContext() {
			GameObject o = context as GameObject;
			return o.GetComponent<BuildButtonContext>();
		}

		protected override GameObject CreateGameObject() {
			return UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonMouseOver);
		}

		public override void OnDestroy() {
			_sb.Length = 0;
			base.OnDestroy();
		}

		/// <summary>
		/// Text order is the def's own mouseover, then template feedback, then unmet requirements,
		/// so failures read last.
		/// </summary>
		public override void RefreshGameObject() {
			var ctx = GetContext();
			var et = FindTemplate(ctx);
			if ( ctx.def.mouseover != null )
				_sb.Append(Loc.Get(ctx.def.mouseover));
			if ( et != null )
				FeedbackUtil.PopulateFromTemplate(_sb, et);
			if ( ! ctx.def.reqs.AllSatisfied(null) ) {
				PopulateFailedButtonRequirements(ctx);
			}
			// An empty builder would leave a blank tip; the marker makes a def with no text
			// visible.
			if ( _sb.Length == 0 )
				_sb.Append("?!"); // XXX for debugging
			var tm = UIUtil.GetTextMesh(go, "Text");
			// ToStringAndReset empties the builder, so each refresh starts from nothing.
			tm.text = _sb.ToStringAndReset();
		}

		/// <summary>
		/// Only PlaceTemplate and the buyutil and buildelevator callbacks name a template, and the
		/// argument slot differs per callback: 2 for buyutil, 1 for buildelevator.
		/// </summary>
		private EntityTemplate FindTemplate(BuildButtonContext ctx) {
			if ( ctx.def == null )
				return null;
			var def = ctx.def;
			string id = null;
			if ( def.action == UIBuildElementAction.PlaceTemplate )
				id = def.GetActionArg(0);
			else if ( def.action == UIBuildElementAction.Callback ) {
				var cbname = def.GetActionArg(0);
				if ( cbname == "buyutil" )
					id = def.GetActionArg(2);
				else if ( cbname == "buildelevator" )
					id = def.GetActionArg(1);
			}
			return id == null ? null : Game.ctx.entityman.FindTemplate(id);
		}

		private void PopulateFailedButtonRequirements(BuildButtonContext ctx) {
			FeedbackUtil.PopulateGameStateRequirements(ctx.def.reqs, _sb);
		}
	}
}
