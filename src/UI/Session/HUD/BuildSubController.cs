using System;
using System.Linq;

using Game.Services;
using Game.Services.Settings;
using Game.Util;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Systems.Events;
using Game.Session.Entities.Config;
using Game.Session.Input;


namespace Game.UI.Session.HUD {
	public class BuildSubController {
		public BuildRibbon view { get; private set; }
		public UIBuildCategory category { get; private set; }
		public UIBuildCategoryTab tab { get; private set; }
		//
		private GameObject _viewgo;
		private GameObject _thistabbuttons;
		private GameObject _thistabheader;
		private GameObject _alltabs;


		public void Initialize(BuildRibbon view, GameObject viewgo) {
			this.view = view;
			_viewgo = viewgo;

			_thistabbuttons = _viewgo.GetChild("Autoscale/Subpanel");
			_thistabheader = _viewgo.GetChild("Subpanel Header");
			_alltabs = _viewgo.GetChild("Autoscale/Tabs");

			SetActiveSubribbon(null);

			Game.ctx.events.AddListener(GameEventType.DefaultModeAfterStarted, OnDefaultInputModeStarted);
			Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnGameStartedWithLoading);
			Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnGameStartedWithoutLoading);
		}

		public void Release() {
			Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnGameStartedWithoutLoading);
			Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnGameStartedWithLoading);
			Game.ctx.events.RemoveListener(GameEventType.DefaultModeAfterStarted, OnDefaultInputModeStarted);

			SetActiveSubribbon(null);

			_alltabs = null;
			_thistabheader = null;
			_thistabbuttons = null;
			_viewgo = null;
			view = null;
		}

		private void OnDefaultInputModeStarted(GameEvent gev) {
			// This fixes bug 35909, where the tutorial popup continues to exist after plot casing opens whilst a tutorial is running.
			if ( Game.serv.tutorial.IsAnyRunning )
				Game.ctx.hud.newbuild.ctrl.SetActiveSubribbon(null);
		}


		private void OnGameStartedWithLoading(GameEvent gev) {
			// this is called on save and reload, to reset the build buttons
			if ( Game.serv.scenarios.sessionType == ScenarioService.Type.StartedFromFile )
				view.ClearAllButtonNewlyEnabledState();
		}

		private void OnGameStartedWithoutLoading(GameEvent gev) {
			if ( Game.ctx.scenario.unlimited ) // regular mode this will turn off all the highlights too early
				view.ClearAllButtonNewlyEnabledState();
		}

		public bool subshowing { get { return category != null; } }

		/// <summary>
		/// Passing the id of the open category closes it, so one click opens and a second click
		/// closes.
		/// </summary>
		public void SetActiveSubribbon(string id) {
			if ( category != null && id == category.id )
				id = null; // toggle

			// First throws if no subribbon has this id, so ids must come from settings.
			var subdef = FindSubOrNull(id);
			// Opening a category always selects its first tab; a category with no tabs throws
			// here.
			var newtab = subdef != null ? FindFirstTab(subdef) : null;
			SetActiveContentsAndTab(subdef, newtab);
		}

		/// <summary>
		/// Keeps the current category; with no category open the tab becomes null and the ribbon
		/// hides.
		/// </summary>
		public void SetActiveTab(string id) {
			var newtab = FindTabOrNull(category, id);
			SetActiveContentsAndTab(category, newtab);
		}
		
		/// <summary>
		/// The old tab's hide callback runs before state changes and the new tab's show callback
		/// after the rebuild, so only one overlay is ever set at a time.
		/// </summary>
		private void SetActiveContentsAndTab(UIBuildCategory newcat, UIBuildCategoryTab newtab) {
			BuildRibbonTabCallbacks.ProcessTabCallback(tab, false);
			if ( tab != null ) // for server nodes, note that we need terminals visible to turn off their LEDs
				view.OnBeforeTabSwitch();

			category = newcat;
			tab = newtab;
			// Both rebuilds read category and tab, so they must run after the fields are assigned.
			RecreateAllTabsButtons();
			RecreateThisTabButtons();
			BuildRibbonTabCallbacks.ProcessTabCallback(tab, true);
			// Returns input to the default mode, dropping any placement started from the previous
			// tab.
			DefaultInputMode.Start();
		}

		//
		// Helpers
		//

		private UIBuildCategory FindSubOrNull(string id) {
			// Null means no category; an unknown non-null id throws instead of returning null.
			return id == null ? null : view.settings.subribbons.First(sub => sub.id == id);
		}

		private UIBuildCategoryTab FindFirstTab(UIBuildCategory def) {
			return def.tabs[0];
		}

		private UIBuildCategoryTab FindTabOrNull(UIBuildCategory def, string id) {
			// Unlike the category lookup, this throws on an unknown tab id even when a category is
			// open.
			return def == null ? null : def.tabs.First(tab => tab.id == id);
		}

		//
		// This tab buttons
		//

		private void RecreateThisTabButtons() {
			if ( category == null || tab == null ) {
				_thistabbuttons.SetActive(false);
				_thistabheader.SetActive(false);
				return;
			}
			_thistabbuttons.SetActive(true);
			_thistabheader.SetActive(true);
			BuildRibbonUtils.PopulateTabHeader(_thistabheader, tab);
			BuildRibbonUtils.RecreateElements(_thistabbuttons, tab.elements, OnRibbonButtonClick);
		}

		internal void RefreshButtons() {
			if ( tab != null ) // XXX pretty sure we can only get away with this because of Unity's hacky fake null objects
				BuildRibbonUtils.RefreshElements(_thistabbuttons);
		}

		internal void ProcessTabElementsIfVisible(System.Action<GameObject> fn) {
			if ( tab != null ) // XXX pretty sure we can only get away with this because of Unity's hacky fake null objects
				fn(_thistabbuttons);
		}

		//
		// All tabs buttons
		//

		private void RecreateAllTabsButtons() {
			// A tab with a null id is shown without a tab strip, as a single-tab category.
			if ( tab == null || tab.id == null ) {
				_alltabs.SetActive(false);
				return;
			}

			_alltabs.SetActive(true);
			RecreateTabButtons(_alltabs.transform, category, tab);
		}

		/// <summary>
		/// Tabs whose visibility requirements fail get no button at all, not a greyed one.
		/// </summary>
		public void RecreateTabButtons(Transform container, UIBuildCategory subdef, UIBuildCategoryTab tab) {
			UIUtil.DestroyAllChildren(container);
			foreach ( var def in subdef.tabs ) {
				bool req = def.visreqs.AllSatisfied(null);
				if ( !req )
					continue;
				var t = UIUtil.MakeUIPrefab(UIPrefab.BuildRibbonTabButton);
				t.name = def.id;
				var button = t.GetComponent<Button>();
				UIUtil.GetButtonTextMesh(button).text = Loc.Get(def.tabname);
				// def is the foreach variable, so each lambda captures its own tab id.
				button.onClick.AddListener(() => { OnTabButtonClick(def.id); });

				bool active = (def == tab);
				UIUtil.GetChild(t, "Image Active").SetActive(active);
				UIUtil.GetChild(t, "Image Inactive").SetActive(!active);

				t.transform.SetParent(container);
				// Reparenting can carry over the parent's scale, so it is reset to 1.
				t.transform.localScale = new Vector3(1,1,1);
			}
		}

		private void OnTabButtonClick(string tabname) { // not really a ribbon button click
			SetActiveTab(tabname);
		}

		//
		// clicks
		//

		private void OnRibbonButtonClick(GameObject button) {
			var context = button.GetComponent<BuildButtonContext>();
			BuildButtonState.GetConfig(context).ClearNewlyEnabledState();
			view.RefreshButtons(); // could be less granular but what the hey, could this be replaced with ClearNewlyEnabledState XXX
			switch (context.def.action) {
			case UIBuildElementAction.PlaceTemplate: PlaceTemplate(context.def); break;
			case UIBuildElementAction.Callback: ProcessCallback(context.def); break;
			default: Logger.Error($"Unexpected action: {context.def.action}"); break;
			}
		}

		internal void PlaceTemplate(UIBuildElementDef def) {
			var templateName = def.GetActionArg(0);
			if ( templateName == null ) {
				Logger.Error($"Missing template for action template, def: {def.locname}");
				return;
			}
			Game.serv.input.Replace(new BuyEntityInputMode(templateName, null));
		}

		internal void ProcessCallback(UIBuildElementDef def) {
			var cbname = def.GetActionArg(0);
			if ( cbname == null ) {
				Logger.Error($"Missing callback name for action callback, def: {def.locname}");
				return;
			}
			var cb = DictionaryUtil.FindOrNull(BuildRibbonCallbacks.callbacks, cbname);
			if ( cb == null ) {
				Logger.Error($"Unknown callback {cbname} for def: {def.locname}");
				return;
			}
			cb(def);
		}
	}
}
