using System;
using Assets.Code.Music;
using Game.Session.Board;
using Game.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Session
{
	/// <summary>
	/// The dialogue for the HUD heatmaps and the overlays
	/// </summary>
	public class HUDLayers : BaseDialog
	{
		/// <summary>
		/// Passes true to the BaseDialog constructor, the same parameter EntityInfoDialog forwards
		/// as silent.
		/// </summary>
		public HUDLayers() : base(true)
		{
		}

		protected override GameObject CreateGameObject()
		{
			GameObject go = UIUtil.MakeUIPrefab(UIPrefab.HUDLayers, UIUtil.FindCanvas());
			return go;
		}

		protected override void InitializeGameObject()
		{
			// Maps button.
			_go.GetChild("Panel Buttons/Maps Button").GetComponent<PlayUISound>().EffectCategory = UIEffectType.PanelRollout;
			// The three panel buttons are mutually exclusive: opening one closes the other two
			// before toggling its own subpanel.
			_go.GetButton("Panel Buttons/Maps Button").onClick.AddListener(() =>
			{
				ShowPipesSubpanel(false);
				ShowGridStuff(false);
				// Read before ShowMapSubpanel changes it, so a second click on the same button
				// closes the subpanel.
				bool active = _go.GetChild("Maps").activeSelf;
				ShowMapSubpanel(!active);
			});

			// Pipes button.
			_go.GetChild("Panel Buttons/Pipes Button").GetComponent<PlayUISound>().EffectCategory = UIEffectType.PanelRollout;
			_go.GetButton("Panel Buttons/Pipes Button").onClick.AddListener(() =>
			{
				// Opening the pipes panel clears any heatmap first so the overlay is not drawn on
				// top of a heatmap.
				Game.ctx.board.debug.heatmaps.ShowHeatmap(HeatmapType.DISABLED);
				ShowMapSubpanel(false);
				ShowGridStuff(false);
				bool active = _go.GetChild("Pipes").activeSelf;
				ShowPipesSubpanel(!active);
			});

			// Grid button.
			_go.GetButton("Panel Buttons/Grid Button").onClick.AddListener(() =>
			{
				ShowMapSubpanel(false);
				ShowPipesSubpanel(false);
				// The grid has no subpanel of its own, so its current state comes from the lot
				// display rather than a child object.
				ShowGridStuff(!Game.ctx.hud.lots.showing);
			});

			// Maps subpanel.
			_go.GetChild("Maps/Hotels").SetActive(Game.settings.isEP1Enabled());

			// Every entry in mapToggles must name an existing child toggle, or the lookup here and
			// in ReleaseGameObject fails.
			foreach (MapEntry entry in mapToggles)
			{
				AddMapListener(_go, entry);
			}

			// Overlays subpanel.
			foreach (PipeEntry entry in pipeButtons)
			{
				AddPipeListener(_go, entry);
			}

			// All pipes on/off button.
			Button allButton = _go.GetButton("Pipes/All");
			allButton.onClick.AddListener(() =>
			{
				// Toggling all pipes changes state outside the individual toggles, so each one is
				// resynced from the display afterwards.
				Game.ctx.sim.infra.display.ToggleAllPipes(this);

				// Set all the individual toggles accordingly.
				foreach (PipeEntry entry in pipeButtons)
				{
					// Setting isOn fires onValueChanged, but the listener only enables or disables
					// when the toggle and display disagree, so the sync causes no further change.
					SyncPipeButtonDisplay(_go, entry);
				}
			});

			UIUtil.GetButtonText(allButton).text = Services.Loc.Get("button.all");

			// These callbacks grey out the pipe controls while an override is active; they must be
			// deregistered in ReleaseGameObject to the same display instance.
			Game.ctx.sim.infra.display.RegisterSetOverrideCallback(OnSetOverride);
			Game.ctx.sim.infra.display.RegisterClearOverrideCallback(OnClearOverride);

			// Everything starts out hidden.
			_go.GetChild("Maps").SetActive(false);
			_go.GetChild("Pipes").SetActive(false);

			// The medals button appears only for scenarios that have medals; the listener is
			// attached either way.
			_go.GetChild("Victories").SetActive(Game.serv.scenarios.CurrentScenarioHasMedals());
			_go.GetButton("Victories/Button").onClick.AddListener(OnVictoriesClick);

			_go.GetChild("Feedback").SetActive(Game.settings.showFeedbackOption);
			_go.GetButton("Feedback/Button").onClick.AddListener(OnFeedbackClick);
		}

		protected override void ReleaseGameObject()
		{
			// This could be happening after game restart with 
			// actions referencing disabled instance of WorldOverlays
			Game.ctx.sim.infra.display.DeregisterSetOverrideCallback(OnSetOverride);
			Game.ctx.sim.infra.display.DeregisterClearOverrideCallback(OnClearOverride);

			// Release heatmap toggles.
			foreach (MapEntry entry in mapToggles)
			{
				_go.GetUIComp<Toggle>(entry.name).onValueChanged.RemoveAllListeners();
			}

			// Release pipe toggles.
			foreach (PipeEntry entry in pipeButtons)
			{
				_go.GetUIComp<Toggle>(entry.button).onValueChanged.RemoveAllListeners();
			}

			_go.GetButton("Victories/Button").onClick.RemoveAllListeners();
			_go.GetButton("Feedback/Button").onClick.RemoveAllListeners();

			// No listener is added to the Debug button here, yet its listeners are still removed,
			// so the child must exist in the prefab.
			_go.GetButton("Panel Buttons/Debug Button").onClick.RemoveAllListeners();
			_go.GetButton("Panel Buttons/Grid Button").onClick.RemoveAllListeners();
			_go.GetButton("Panel Buttons/Maps Button").onClick.RemoveAllListeners();
			_go.GetButton("Panel Buttons/Pipes Button").onClick.RemoveAllListeners();

			// Hide the geometry for infra overlay.
			if (Game.ctx.sim.infra.display.ShowingOverlay(this))
			{
				Game.ctx.sim.infra.display.HideOverlayAndAllPipes(this);
			}
		}

		/// <summary>
		/// Helper which adds an "onValueChanged" listener for a given toggle.
		/// </summary>
		static GameObject AddMapListener(GameObject go, MapEntry entry)
		{
			Toggle toggle = go.GetUIComp<Toggle>(entry.name);
			toggle.onValueChanged.AddListener((bool value) =>
			{
				if (value)
				{
					// Picking a heatmap toggle turns on its map; the toggle being switched off
					// does nothing, since another toggle in the group turns on.
					Game.ctx.board.debug.heatmaps.ShowHeatmap(entry.type);

					// Choosing Maps Off also closes the maps subpanel, reached through the HUD
					// manager because this helper is static.
					if (entry.type == HeatmapType.DISABLED)
					{
						Game.ctx.hud.hudmap.ShowMapSubpanel(false);
					}
				}
			});

			toggle.gameObject.GetTextMesh("Label").text = Services.Loc.Get(entry.lockey);
			return toggle.gameObject;
		}

		/// <summary>
		/// Helper which adds an "onValueChanged" listener for a given toggle.
		/// </summary>
		static GameObject AddPipeListener(GameObject go, PipeEntry entry)
		{
			Toggle toggle = go.GetUIComp<Toggle>(entry.button);
			toggle.onValueChanged.AddListener((bool value) =>
			{
				var hud = Game.ctx.hud.hudmap;
				// Checking the current state first makes the listener idempotent, so programmatic
				// isOn changes do not enable or disable a pipe twice.
				if (value && !Game.ctx.sim.infra.display.ShowingPipe(entry.type, hud))
				{
					Game.ctx.sim.infra.display.EnablePipe(entry.type, hud);
				}
				else if (!value && Game.ctx.sim.infra.display.ShowingPipe(entry.type, hud))
				{
					Game.ctx.sim.infra.display.DisablePipe(entry.type, hud);
				}
			});

			// A null filter means the pipe is always available; HVAC is shown only when EP1 is
			// enabled.
			bool enabled = entry.filter == null || entry.filter();
			toggle.gameObject.SetActive(enabled);

			toggle.gameObject.GetTextMesh("Label").text = Services.Loc.Get(entry.lockey);
			return toggle.gameObject;
		}

		private void SyncPipeButtonDisplay(GameObject go, PipeEntry entry)
		{
			Toggle toggle = go.GetUIComp<Toggle>(entry.button);
			// A pipe counts as on while it has showers or is forced by an override.
			toggle.isOn = Game.ctx.sim.infra.display.PipeHasShowersOrIsOverride(entry.type);
		}

		private void SetPipeButtonsInteractable(bool interactable)
		{
			foreach (PipeEntry entry in pipeButtons)
			{
				Toggle toggle = _go.GetUIComp<Toggle>(entry.button);
				toggle.interactable = interactable;
			}

			Button allButton = _go.GetButton("Pipes/All");
			allButton.interactable = interactable;
		}
		private void OnSetOverride()
		{
			SetPipeButtonsInteractable(false);
		}
		private void OnClearOverride()
		{
			SetPipeButtonsInteractable(true);
		}

		readonly MapEntry[] mapToggles = new MapEntry[]
		{
			new MapEntry{  name="Maps/Happiness",       lockey="ui.maps.satisfaction", type=HeatmapType.satisfactionHeatmap},
			new MapEntry{  name="Maps/Profitability",   lockey="ui.maps.profitability", type=HeatmapType.profitabilityHeatmap},
			new MapEntry{  name="Maps/Traffic",         lockey="ui.maps.traffic",      type=HeatmapType.trafficHeatmap},
			new MapEntry{  name="Maps/Noise",           lockey="ui.maps.noise",        type=HeatmapType.noiseHeatmap},
			new MapEntry{  name="Maps/Smells",          lockey="ui.maps.smells",       type=HeatmapType.smellHeatmap},
			new MapEntry{  name="Maps/Aesthetics",      lockey="ui.maps.aesthetics",   type=HeatmapType.aestheticsHeatmap},
			new MapEntry{  name="Maps/Elevator",        lockey="ui.maps.elevator",     type=HeatmapType.elevatorHeatmap},
			new MapEntry{  name="Maps/Floor",           lockey="ui.maps.floor",        type=HeatmapType.floorHeatmap},
			new MapEntry{  name="Maps/Grime",           lockey="ui.maps.grime",        type=HeatmapType.grimeHeatmap},
			new MapEntry{  name="Maps/Trash",           lockey="ui.maps.trash",        type=HeatmapType.trashHeatmap},
			new MapEntry{  name="Maps/Hotels/Occupancy",lockey="ui.maps.hotelocc",    type=HeatmapType.hotelOccHeatmap},
			new MapEntry{  name="Maps/Hotels/Cleanliness",lockey="ui.maps.hotelclean", type=HeatmapType.hotelCleanHeatmap},
			new MapEntry{  name="Maps/Maps Off",        lockey="ui.maps.off",          type=HeatmapType.DISABLED},
		};

		readonly PipeEntry[] pipeButtons = new PipeEntry[]
		{
			new PipeEntry{  button="Pipes/Power",      lockey="ui.utilpower.pipes",type=RangeType.UtilPower},
			new PipeEntry{  button="Pipes/Phone",      lockey="ui.utilphone.pipes",type=RangeType.UtilPhone},
			new PipeEntry{  button="Pipes/Cable",      lockey="ui.utilcable.pipes",type=RangeType.UtilCable},
			new PipeEntry{  button="Pipes/Water",      lockey="ui.utilwater.pipes",type=RangeType.UtilWater},
			new PipeEntry{  button="Pipes/Gas",        lockey="ui.utilgas.pipes",  type=RangeType.UtilGas},
			new PipeEntry{  button="Pipes/HVAC",       lockey="ui.utilhvac.pipes", type=RangeType.UtilHVAC, filter=Game.settings.isEP1Enabled },
		};

		/// <summary>
		/// Force all subpanels to close, e.g. when quitting the level.
		/// </summary>
		public void ForceCloseAll()
		{
			ShowMapSubpanel(false);
			ShowPipesSubpanel(false);
			ShowGridStuff(false);
		}

		private void ShowMapSubpanel(bool show)
		{
			_go.GetChild("Maps").SetActive(show);

			// Explicit turning off heatmaps here in UI.
			if (!show)
			{
				Game.ctx.board.debug.heatmaps.ShowHeatmap(HeatmapType.DISABLED);
			}
		}

		private void ShowPipesSubpanel(bool show)
		{
			_go.GetChild("Pipes").SetActive(show);

			// The pipes UI has two parts - one which only shows the UI, and
			// one which sets the game into a mode which highlights the 
			// various terrain and utility connections.
			// 
			// Ideally, these would retain their independence, but currently this seems tricky.  
			//
			// What we do instead is tie them together here, so that the pipes
			// mouseover behavior only occurs while the pipes UI is showing.

			bool showing = Game.ctx.sim.infra.display.ShowingOverlay(this);

			// Only transitions act; repeated calls with the same value leave the overlay
			// untouched.
			if (showing && !show)
			{
				Game.ctx.sim.infra.display.HideOverlayAndAllPipes(this);
			}

			if (!showing && show)
			{
				Game.ctx.sim.infra.display.ShowOverlayAndAllPipes(this);
			}
		}

		private void ShowGridStuff(bool show)
		{
			Game.ctx.hud.lots.ShowLotDisplay(show);
		}

		public bool IsMapSubpanelShowing()
		{
			return _go.GetChild("Maps").activeSelf;
		}

		public bool IsPipeSubpanelShowing()
		{
			return _go.GetChild("Pipes").activeSelf;
		}

		private void OnVictoriesClick()
		{
			// Scenario -1 to show all
			Game.serv.dialogs.AddPopup(new Scenarios.MedalsPopup(-1));
		}

		private void OnFeedbackClick()
		{
			const String FEEDBACK_PREFIX = "https://docs.google.com/forms/d/FEEDBACK_FORM_ID/viewform?entry.1645850055&entry.764038891&entry.1627045008=";
			// The system info contains spaces, slashes and newlines, so it is escaped before being
			// appended as the last query value.
			string escapedInfo = WWW.EscapeURL(GatherSystemInfo());
			Application.OpenURL(FEEDBACK_PREFIX + escapedInfo);
		}

		private string GatherSystemInfo()
		{
			return ("game build / session / sim time: " + Game.settings.build.ToString() + " / "
				+ Game.serv.saveload.player.prefs.stats.session + " "
				+ Game.serv.saveload.player.prefs.stats.uuid + " / "
				+ Game.ctx.clock.elapsedSimSeconds.ToString() + "\n"

				+ "floors / basements: " + Game.ctx.board.space.stats.maxFloor.ToString() + " / "
				+ Game.ctx.board.space.stats.minFloor.ToString() + "\n"

				+ "total tiles / units / npcs: " + Game.ctx.board.space.stats.floorTiles.ToString() + " / "
				+ Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Count.ToString() + " / "
				+ Game.ctx.entityman.GetCachedPeepEntitiesUnsafe().Count.ToString() + "\n"

				+ "os / memory / used: " + SystemInfo.operatingSystem + " / "
				+ SystemInfo.systemMemorySize.ToString() + " MB / "
				+ (GC.GetTotalMemory(false) >> 20).ToString() + " MB\n"

				+ "video / res / memory: " + SystemInfo.graphicsDeviceName + " / "
				+ Screen.width.ToString() + "x" + Screen.height.ToString() + " / "
				+ SystemInfo.graphicsMemorySize.ToString() + " MB\n"

				+ "max texture size: " + SystemInfo.maxTextureSize.ToString() + " / "
				+ "shader level: " + SystemInfo.graphicsShaderLevel.ToString());
		}

		#region Internal Classes
		private struct MapEntry
		{
			public string name;
			public string lockey;
			public HeatmapType type;
		}

		private struct PipeEntry
		{
			public string button;
			public string lockey;
			public RangeType type;
			public Func<bool> filter;
		}
		#endregion
	}
}
