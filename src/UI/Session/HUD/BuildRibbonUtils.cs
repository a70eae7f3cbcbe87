using System;
using System.Collections.Generic;
using Game.UI.MouseOvers;
using Game.Util;
using Game.Systems.Events;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Services.Settings;
using Assets.Code.Music;
using Game.Session.Entities.Config;
using Game.Services;
using Transform = UnityEngine.Transform;
using Object = UnityEngine.Object;
using Game.Session.Input;

namespace Game.UI.Session.HUD {
	internal static class BuildRibbonUtils {
		static private System.Action<Transform> _refreshChild;

		public static void RecreateElements(GameObject container, List<UIBuildElementDef> defs, System.Action<GameObject> action) {
			// for the top level scripted temple buttons
			UIUtil.DestroyAllChildren(container);
			// Defs are added in list order, which sets their order on screen.
			for ( int i=0, n=defs.Count; i < n; ++i )
				MakeAndAddElement(container.transform, defs[i], action);
		}

		public static void PopulateTabHeader(GameObject headerpanel, UIBuildCategoryTab tab) {
			// Sort of ugly in that headerpanel has to exist as a gameobject for any tab to work.
			if ( tab.tabheader == null )
				headerpanel.SetActive(false);
			else {
				headerpanel.SetActive(true);
				var tm = UIUtil.GetTextMesh(headerpanel, "Text");
				tm.text = Loc.Get(tab.tabheader);
			}
		}

		/// <summary>
		/// Walks every descendant, not just direct children, so nested buttons refresh too.
		/// </summary>
		public static void RefreshElements(GameObject container) {
			// XXX have to do a full walk here because text fields light up as they have unlock reqs
			var t = container.transform;
			// The delegate is cached once so repeated refreshes reuse it.
			if ( _refreshChild == null ) {
				_refreshChild = child => BuildRibbonUtils.RefreshValidState(child.gameObject);
			}
			UIUtil.WalkChildren(t, _refreshChild, true);
		}

		public static void MakeAndAddElement(Transform container, UIBuildElementDef def, System.Action<GameObject> action) {
			GameObject go = null;
			switch ( def.type ) {
			case UIBuildElementType.Separator:
				go = MakeSeparator(def);
				break;
			case UIBuildElementType.Text:
				go = MakeText(def);
				break;
			case UIBuildElementType.Button: case UIBuildElementType.ButtonPreview:
				go = MakeButton(def, action);
				break;
			default:
				Logger.Warning($"Unknown type: {def.type}");
				break;
			}
			if ( go != null ) {
				go.transform.SetParent(container, false);
				// Elements are always created and only hidden when visibility requirements fail.
				go.SetActive(def.visreqs.AllSatisfied(null));
			}
		}

		public static GameObject MakeSeparator(UIBuildElementDef def) {
			var prefab = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonSeparator);
			if ( def.width != 0 )
				Logger.Warning("TODO: implement separator width override");
			return prefab;
		}

		public static GameObject MakeText(UIBuildElementDef def) {
			var prefab = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonText);
			if ( def.width != 0 )
				Logger.Warning("TODO: implement text width override");
			var tm = prefab.GetComponent<TextMeshProUGUI>();
			tm.text = Loc.Get(def.locname); // should we do this on refresh?
			return prefab;
		}

		/// <summary>
		/// Text colours: white when usable, orange for a new unlock or highlight, dark grey when
		/// locked.
		/// </summary>
		public static readonly Color ValidButtonColor = new Color32(255, 255, 255, 255);
		public static readonly Color NewButtonColor = new Color32(255, 180, 40, 255);
		public static readonly Color InvalidButtonColor = new Color32(80, 80, 80, 255);


		public static GameObject MakeButton(UIBuildElementDef def, System.Action<GameObject> action) {
			GameObject element = UIUtil.MakeUIPrefab(def.type==UIBuildElementType.Button ? UIPrefab.BuildRibbonButton : UIPrefab.BuildRibbonButtonPreview);
			if ( def.width != 0 )
				Logger.Warning("TODO: implement button width override");
			var ctx = element.AddComponent<BuildButtonContext>();
			ctx.def = def;

			var button = element.GetComponent<Button>();
			button.onClick.AddListener(() => {
				action(element);
			});
			UIUtil.AttachSFXToGameObject(element);

			element.GetComponent<PlayUISound>().EffectCategory = def.sfx;

			RefreshValidState(element);

			return element;
		}

		/// <summary>
		/// An explicit locname wins; otherwise a PlaceTemplate button falls back to its template's
		/// unit name, and null means neither exists.
		/// </summary>
		public static string GetLocString(this UIBuildElementDef def) {
			if ( def.locname != null )
				return def.locname;
			// Chain back to a template loc string action
			if ( def.action == UIBuildElementAction.PlaceTemplate && def.values.Count > 0 ) {
				var t = Game.ctx.entityman.FindTemplate(def.values[0]);
				// null entities weren't loading for some reason
				if ( t != null && t.unit != null && t.unit.locname != null )
					return t.unit.locname;
			}
			return null;
		}

		// Keep in sync with score button
		public static string GetLocName(this UIBuildElementDef def) {
			// Returns "?" rather than null so a button text is never empty.
			var locname = def.GetLocString();
			if ( locname == null ) {
				Logger.Warning("Missing button locname!");
				return "?";
			}
			return Loc.Get(locname);
		}

		/// <summary>
		/// Quietly skips non-button elements such as text and separators, which makes it usable on
		/// a full child walk.
		/// </summary>
		public static void RefreshValidState(GameObject element) {
			var ctx = element.GetComponent<BuildButtonContext>();
			if ( ctx == null || ctx.def == null || !ctx.def.IsButton )
				return;
			var button = element.GetComponent<Button>();
			if ( button == null )
				return;

			var state = BuildButtonState.GetConfig(ctx).RefreshState(ctx.def);
			// Disabled buttons keep their GameObject and tip; only clicks are blocked.
			button.enabled = state == BuildButtonState.States.Enabled || state == BuildButtonState.States.NewlyEnabled;
			var locstr = GetLocName(ctx.def);

			bool newly = false, inv = false;
			switch ( state ) {
			case BuildButtonState.States.Disabled:
				inv = true;
				break;
			case BuildButtonState.States.NewlyEnabled:
				newly = true;
				break;
			case BuildButtonState.States.Enabled:
				// An already-enabled button can still be highlighted if its def asks for it.
				if ( BuildButtonState.ShouldHighlight(ctx.def) )
					newly = true;
				break;
			}

			// Names the object after locname, which may be null for template-named buttons.
			element.name = ctx.def.locname;
			var mesh = button.GetButtonTextMesh();
			// don't use asset prefixes with stacked number etc
			mesh.text = locstr;
			mesh.color = inv ? InvalidButtonColor : newly ? NewButtonColor : ValidButtonColor;
		}



	}
}
