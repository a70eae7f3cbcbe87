using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.UI.MouseOvers;
using Game.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using System.Text;
using Game.Systems.Events;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Music;
using Game.Session.Entities.Config;
using Transform = UnityEngine.Transform;
using Object = UnityEngine.Object;
using Game.Session.Input;

namespace Game.UI.Session.HUD {
	/// <summary>
	/// Holds every build button's unlock state in BuildButtonState and saves it with the game.
	/// </summary>
	public class BuildRibbon : BaseDialog, ICancelableHudDialog, ISaveLoadProvider {
		internal UISettings settings { get { return Game.serv.globals.settings.ui; } }
		public BuildSubController ctrl { get; private set; }

		public BuildRibbon() : base(true) { }

		protected override GameObject CreateGameObject() {
      return UIUtil.MakeUIPrefab(UIPrefab.BuildRibbon, UIUtil.FindCanvas());
    }

		protected override void InitializeGameObject() {
			// Configs are filled with isInit true, so buttons already unlocked at start count as
			// seen and are not highlighted.
			foreach (var group in settings.mainribbon) {
				BuildButtonState.PopulateConfigs(group.group, true);
			}
			foreach (var category in settings.subribbons) {
				foreach (var tab in category.tabs) {
					BuildButtonState.PopulateConfigs(tab.elements, true);
				}
			}
			ctrl = new BuildSubController();
			ctrl.Initialize(this, _go);
			Game.serv.mouseovers.Register(MouseOverType.BuildRibbonButton, new BuildRibbonMouseover());
      MakeButtons();
			Game.ctx.sim.prestige.OnPrestigeUpdated.Add(OnPrestigeUpdated);
			Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
			Game.ctx.sim.consultants.onUpgradesChanged.Add(OnUpgradesChanged);
			// Starts with no subribbon open; this also clears newly enabled marks on visible tabs.
			SetActive(null);
		}

		protected override void ReleaseGameObject() {
			SetActive(null);
			Game.ctx.sim.consultants.onUpgradesChanged.Remove(OnUpgradesChanged);
			Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
			Game.ctx.sim.prestige.OnPrestigeUpdated.Remove(OnPrestigeUpdated);
			Game.serv.mouseovers.Unregister(MouseOverType.BuildRibbonButton);
			ctrl.Release();
			ctrl = null;
			// Runs after ctrl.Release so nothing reads the configs once they are null.
			BuildButtonState.ClearConfigs();
		}

    void MakeButtons() {
			var groups = settings.mainribbon;
			var panel = UIUtil.GetChild(_go, "Main Panel");
			foreach (var group in groups) {
				var groupcontainer = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonButtonGroup, panel);
				BuildRibbonUtils.RecreateElements(groupcontainer, group.group, OnButtonClick);
			}
    }

		internal void RefreshButtons() {
			var panel = UIUtil.GetChild(_go, "Main Panel");
			BuildRibbonUtils.RefreshElements(panel);
			if (ctrl.subshowing) {
				ctrl.RefreshButtons();
			}
		}

    void OnPrestigeUpdated() { RefreshButtons(); }

    void OnUpgradesChanged() { RefreshButtons(); }

		void OnTokenChange(TokenType type, int previous, int current) { RefreshButtons(); }

		public bool CanCancel() {
			return ctrl.subshowing;
		}

		public void OnCancel() {
			SetActive(null);
		}

    /// <summary>
    /// Called on leaving a tab or changing the active ribbon, so highlights last only while the tab
    /// is seen.
    /// </summary>
    internal void ClearTabButtonsNewlyEnabledState() {
      bool any = false;
      ctrl.ProcessTabElementsIfVisible(tab => {
        foreach (Transform tr in tab.transform) {
          var ctx = tr.gameObject.GetComponent<BuildButtonContext>();
          if (ctx == null || ctx.def == null || !ctx.def.IsButton) { continue; }
          var state = BuildButtonState.GetConfig(ctx.def);
          if (state.state == BuildButtonState.States.NewlyEnabled) {
            state.ClearNewlyEnabledState();
            any = true;
          }
        }
      });
      if (any) { RefreshButtons(); }
    }

		public void ClearAllButtonNewlyEnabledState() {
			UIUtil.WalkChildren(_go, tr => {
				BuildButtonContext ctx = tr.GetComponent<BuildButtonContext>();
				if (ctx == null || ctx.def == null || !ctx.def.IsButton) { return; }
				// The first action argument names a subribbon; its buttons are cleared too even if
				// never opened.
				var cat = FindSubOrNull(ctx.def.GetActionArg(0));
				if (cat != null) { // the buttons in the subribbon shown from this button
					foreach (var tab in cat.tabs) {
						foreach (var elemDef in tab.elements) {
							ClearButtonNewlyEnabledState(elemDef);
						}
					}
				}
				ClearButtonNewlyEnabledState(ctx.def);
			}, true);
			RefreshButtons();
			SetActive(null);
		}

		void ClearButtonNewlyEnabledState(UIBuildElementDef def) {
			if (def != null && def.IsButton) {
				var state = BuildButtonState.GetConfig(def);
				// State is recomputed first so a button unlocked since last refresh is cleared and
				// not left newly enabled.
				state.RefreshState(def, false);
				state.ClearNewlyEnabledState(false);
			}
		}

    void OnButtonClick(GameObject element) {
      var ctx = element.GetComponent<BuildButtonContext>();
			var state = BuildButtonState.GetConfig(ctx);
			state.ClearNewlyEnabledState();
      RefreshButtons();
      SetActive(ctx.def);
    }

    void SetActive(UIBuildElementDef def) {
			Game.serv.mouseovers.OnMouseOut(MouseOverType.BuildRibbonButton);
			// Runs before the ribbon switch so the tab being left loses its highlights.
			ClearTabButtonsNewlyEnabledState();
      if (def == null) { ctrl.SetActiveSubribbon(null); return; }
      if (def.action == UIBuildElementAction.Callback) {
        ctrl.SetActiveSubribbon(null);
        ctrl.ProcessCallback(def);
        return;
      }

      string subribbon = def.GetActionArg(0);
      ctrl.SetActiveSubribbon(subribbon);
    }

    internal void OnBeforeTabSwitch() {
      ClearTabButtonsNewlyEnabledState();
    }

		public Hashtable Save() {
			var table = new Hashtable();
			table.Add("allconfigs", BuildButtonState.Save());
			return table;
		}

		public void Load(Hashtable data) {
			// Throws if the save has no allconfigs entry.
			var table = (Hashtable)data["allconfigs"];
			BuildButtonState.Load(table);
			RefreshButtons();
			ctrl.RefreshButtons();
		}

		//
		// utils
		//

		internal UIBuildCategory FindSubOrNull(string id) {
			if (id != null) {
				var subs = settings.subribbons;
				for (int i = 0, iend = subs.Count; i < iend; ++i) {
					if (subs[i].id == id) { return subs[i]; }
				}
			}
			return null;
		}

	}

	public class BuildButtonContext : MonoBehaviour {
		public UIBuildElementDef def;
	}

  /// <summary>
  /// Keyed by the element's loc string, so elements sharing a loc string share one state.
  /// </summary>
  public class BuildButtonState {
    public static Dictionary<string, BuildButtonState> allconfigs;
    public enum States { Enabled, Disabled, NewlyEnabled }
    public States state;
    public bool seen;
    [Obsolete] public bool lastreqsstate;

    public static void PopulateConfigs(IEnumerable<UIBuildElementDef> defs, bool isInit) {
			// Keeps earlier entries; a duplicate key keeps the first config.
			if (allconfigs == null) { allconfigs = new Dictionary<string, BuildButtonState>(); }
      foreach (var def in defs.Where(def => BuildRibbonUtils.GetLocString(def) != null)) {
        var config = new BuildButtonState();
        config.RefreshState(def, isInit);
        if (!allconfigs.ContainsKey(BuildRibbonUtils.GetLocString(def))) {
          allconfigs.Add(BuildRibbonUtils.GetLocString(def), config);
        } else {
          if (def.type != UIBuildElementType.Text) {
            // I don't fully get why this *can* happen for text buttons, so I'll ignore that.
            Logger.Error("BuildButtonState with key " + BuildRibbonUtils.GetLocString(def) + " already exists.");
          }
        }
      }
		}

		public static void ClearConfigs() {
			allconfigs = null;
		}

		public static BuildButtonState GetConfig(BuildButtonContext ctx) {
			return GetConfig(ctx.def);
		}

		public static BuildButtonState GetConfig(UIBuildElementDef def) {
			string key = BuildRibbonUtils.GetLocString(def);
			// Throws when the def's loc string was never populated or configs were cleared.
			return allconfigs[key];
		}

		public static Hashtable Save() {
      var states = new Hashtable();
			foreach (var kvp in allconfigs) {
        states.Add(kvp.Key, Game.serv.serializer.Serialize(kvp.Value));
      }
      return states;
		}

		public static void Load(Hashtable data) {
      // Only known keys load; saved keys for removed buttons are dropped and new buttons keep
      // their fresh state.
      foreach (var key in allconfigs.Keys.ToArray()) {
        if (data.ContainsKey(key)) {
          allconfigs[key] = Game.serv.serializer.Deserialize<BuildButtonState>(data[key]);
        }
      }
		}

    /// <summary>
    /// A button with no reqs that places nothing is always Enabled. Otherwise it needs reqs met
    /// and, for PlaceTemplate, somewhere to place the template; then it is Enabled if seen,
    /// NewlyEnabled if not, else Disabled.
    /// </summary>
    public States RefreshState(UIBuildElementDef def, bool isInit = false) {
			// !rqs && !place -> enabled
			// rqs && rqsbad -> disabled
			// rqs && rqsok !placeok  -> disabled
			// rqs && rqsok placeok -> (ol ? enabled : newlyenabled)
			// rqsok -> unlocked state
			// optional to mark unlocked as seen

			bool hasreqs = def.reqs.Count > 0;
			bool isrqsbad = hasreqs && !def.reqs.AllSatisfied();
			bool isplace = def.action == UIBuildElementAction.PlaceTemplate;
			bool cantplace = isplace && !FeedbackUtil.CanTemplateBePlacedSomewhere(def.GetActionArg(0));

			if (!hasreqs && !isplace) {
				state = States.Enabled;
			} else {
				bool isok = !isrqsbad && !cantplace;
				if (isok) {
          // use seen flag to, one and only one time, get the init'ed buttons (that are already enabled) to be shown as default
          seen = seen || isInit;
					state = seen ? States.Enabled : States.NewlyEnabled;
				} else {
					state = States.Disabled;
				}
			}
			return state;
		}

    public void ClearNewlyEnabledState(bool markAllAsSeen = true) {
      if (state == States.NewlyEnabled) {
        state = States.Enabled;
      }
      // With markAllAsSeen false a Disabled button stays unseen, so it can still highlight once
      // unlocked.
      bool markseen = markAllAsSeen || (state == States.Enabled);
      if (markseen) {
        seen = true;
      }
    }

    // @see UIButton.HasColorKey(..)
    // this will return true if this button is enabled but not considered "seen",
		// *OR* if any of the buttons in its subribbon are enabled but not considered "seen"
    // a newly enabled button is one that:
    // - *is* true when the click action is PlaceTemplate || reqs met && yet all props satisfied (the Seen check prevents it, but has not yet been set since clicking)
    // - *is not* true when the click action is ViewPanel, ToggleTinter, or ExternalURL
    // - *is* true when it was disabled from AllSatisfied & is now AllSatisfied (i.e., the reqs aren't some building currently not built, but some level requirement)
    public static bool ShouldHighlight(UIBuildElementDef def) {
      var config = GetConfig(def);
      if (config.state == States.NewlyEnabled) { return true; }
      // if the button doesn't pop a subribbon, we're done checking
      if (Game.ctx.hud.newbuild == null) { return false;  } // probably hub
			var cat = Game.ctx.hud.newbuild.FindSubOrNull(def.GetActionArg(0));
      if (cat != null) {
        for (int i = 0, iend = cat.tabs.Count; i < iend; ++i) {
					var tab = cat.tabs[i];
					for (int j = 0, jend = tab.elements.Count; j < jend; ++j) {
						var datidef = tab.elements[j];
						if (datidef == null || !datidef.IsButton) { continue; }
						var state = GetConfig(datidef);
						// Children are refreshed here so the parent lights up as soon as a
						// subribbon button unlocks; nested subribbons recurse.
						state.RefreshState(datidef, false);
						if (ShouldHighlight(datidef)) { return true; }
					}
        }
      }
      return false;
    }

  }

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
