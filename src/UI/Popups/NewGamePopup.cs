using Game.Services;
using Game.Services.Input;
using Game.Services.Platform;
using Game.Services.Settings;
using Game.Session;
using Game.Screens;
using Game.UI.Popups;
using Game.Util;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Linq;
using MideTra.Math;
using System;

namespace Game.UI.Popups
{

/// <summary>
/// New-game dialog that gathers difficulty, lot size, backdrop, name, seed and toggles, then starts
/// a session through ScenarioConfig.
/// </summary>
public class NewGamePopup : BasePopup, IKeyboardHandler
{
	/// <summary>
	/// Used for the random building name and default seed, not passed to the session; the session
	/// gets whatever seed the field holds.
	/// </summary>
	IRandom _random = new TinyMT();

	public NewGamePopup()
	{
	}

	public KeyboardHandler GetKeyHandler()
	{
		return _keyhandler;
	}

	protected override GameObject CreateAndAttachGameObject()
	{
		return UIUtil.MakeUIPrefab(UIPrefab.NewGamePopup, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		// Seeded from the clock so each opening suggests a different name and seed.
		_random.Init((uint)DateTime.Now.Ticks);

		UIUtil.GetButton(_go, "Panel/Name Panel/Edit Button").onClick.AddListener(OnNameEditClick);

		UIUtil.GetButton(_go, "Panel/Panel/Ok Button").onClick.AddListener(StartGame);
		UIUtil.GetButton(_go, "Panel/Panel/Cancel Button").onClick.AddListener(OnClose);

		UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("newgame.title");
		UIUtil.GetTextMesh(_go, "Panel/Panel/Ok Button/Text").text = Loc.Get("button.startgame");
		UIUtil.GetTextMesh(_go, "Panel/Panel/Cancel Button/Text").text = Loc.Get("button.back");

		_unlimited = UIUtil.GetUIComp<Toggle>(_go, "Panel/Unlimited Toggle");
		// SetListener rather than AddListener, so the description refresh is registered once even
		// if listeners were already attached.
		_unlimited.onValueChanged.SetListener(OnUnlimitedChanged);
		_advanced = UIUtil.GetUIComp<Toggle>(_go, "Panel/Advanced Toggle");
		_advanced.onValueChanged.SetListener(OnSettings);

		_randomevents = UIUtil.GetUIComp<Toggle>(_go, "Panel/Advanced/Random Events Toggle");
		// Random events default on each time the dialog opens; this choice is not stored in the
		// player prefs.
		_randomevents.isOn = true;

		var lastdiff = Game.serv.saveload.player.prefs.game.lastdiffindex;
		var startups = Game.serv.globals.settings.newgame.startup;
		var lastboard = Game.serv.saveload.player.prefs.game.lastboardindex;
		var boardsizes = Game.serv.globals.settings.newgame.boards;

		UIUtil.GetTextMesh(_go, "Panel/Options Panel/Title").text = Loc.Get("newgame.options");
		var panel = UIUtil.GetChild(_go, "Panel/Options Panel/Dropdown");
		var dropdown = panel.GetComponent<Dropdown>();
		dropdown.options.Clear();
		dropdown.AddOptions(startups.Select(s => (Loc.Get(s.locname))).ToList());
		// Listener is attached before value is set, so restoring the saved index fires a refresh
		// if it differs from the current value.
		dropdown.onValueChanged.AddListener(OnDropDownsChanged);
		// Saved index is clamped so a shorter startup list after a settings change still gives a
		// valid choice; e.g. saved 5 with 3 entries becomes 2.
		dropdown.value = MathUtil.Clamp(lastdiff, 0, startups.Count - 1);

		UIUtil.GetTextMesh(_go, "Panel/Lot Size Panel/Title").text = Loc.Get("newgame.lotsize");
		var lot_panel = UIUtil.GetChild(_go, "Panel/Lot Size Panel/Dropdown");
		var lot_dropdown = lot_panel.GetComponent<Dropdown>();
		lot_dropdown.options.Clear();
		lot_dropdown.AddOptions(boardsizes.Select(s => (Loc.Get(s.locname))).ToList());
		lot_dropdown.onValueChanged.AddListener(OnDropDownsChanged);
		// Same clamp for the lot size saved index against the board list.
		lot_dropdown.value = MathUtil.Clamp(lastboard, 0, boardsizes.Count - 1);

		var backdropopts = MakeBackdropOptions();
		UIUtil.GetTextMesh(_go, "Panel/Advanced/Backdrop Panel/Title").text = Loc.Get("newgame.backdrop");
		var bd_dropdown = UIUtil.GetChild(_go, "Panel/Advanced/Backdrop Panel/Dropdown").GetComponent<Dropdown>();
		bd_dropdown.options.Clear();
		bd_dropdown.AddOptions(backdropopts);
		bd_dropdown.onValueChanged.AddListener(OnDropDownsChanged);
		bd_dropdown.value = 0;

		var bdpanel = UIUtil.GetChild(_go, "Panel/Advanced/Backdrop Panel");
		// With only the base backdrop there is nothing to choose, so the panel is hidden and
		// Default is used.
		bdpanel.SetActive(backdropopts.Count > 1);

		_inputField = UIUtil.GetChild(_go, "Panel/Name Panel/Name Text").GetComponent<InputField>();
		_inputField.onEndEdit.AddListener(OnEndEdit);
		_inputField.text = Loc.Get("newgame.randomtowername", _random);

		UIUtil.GetTextMesh(_go, "Panel/Advanced/RNG Seed/RNG Text").text = Loc.Get("newgame.adv.rng");
		_rngField = UIUtil.GetChild(_go, "Panel/Advanced/RNG Seed/RNG Panel/Name Text").GetComponent<InputField>();
		_rngField.onEndEdit.AddListener(OnEndEditRNG);
		// Editor builds use a fixed seed so runs repeat; players get a fresh random one.
		_rngField.text = Game.settings.isEditor ? "123" : _random.Generate().ToString();

		// Advanced panel starts hidden whatever the toggle shows; OnSettings only reacts to later
		// toggle changes.
		GetAdvancedPanel().SetActive(false);

		var keyconfig = new List<KeyInput>();
		keyconfig.Add(new KeyInput(KeyCode.Return, OnEnterKey));
		keyconfig.Add(new KeyInput(KeyCode.KeypadEnter, OnEnterKey));
		keyconfig.Add(new KeyInput(KeyCode.Escape, OnExitKey));
		_keyhandler = new BasicKeyboardHandler(KeyboardHandler.Priority.HighestModalDialog, keyconfig);
		// Pushed at modal priority so Enter and Escape reach this dialog first; removed again in
		// ReleaseGameObject.
		Game.serv.keyboard.PushHandler(this);

		// Explicit refresh, since the dropdown listeners fire only when a value actually changes.
		RefreshDropdownsAndDescription();

		UIUtil.ForceRebuildTextLayoutImmediate(UIUtil.GetChild(_go, "Panel"));
	}

	/// <summary>
	/// Base backdrop always comes first, so index 0 is Default; pack backdrops are added only when
	/// that pack is installed.
	/// </summary>
	List<Dropdown.OptionData> MakeBackdropOptions()
	{
		var list = new List<Dropdown.OptionData>();
		list.Add(new BackdropOptionData { text = Loc.Get("newgame.backdrop.base"), backdrop = ScenarioDefinition.BackdropStyle.Default });
		if (Game.serv.platform.handler.IsPackInstalled(PackID.EP1))
			list.Add(new BackdropOptionData { text = Loc.Get("newgame.backdrop.ep1"), backdrop = ScenarioDefinition.BackdropStyle.EP1 });
		if (Game.serv.platform.handler.IsPackInstalled(PackID.CP2))
			list.Add(new BackdropOptionData { text = Loc.Get("newgame.backdrop.cp2"), backdrop = ScenarioDefinition.BackdropStyle.CP2 });
		if (Game.serv.platform.handler.IsPackInstalled(PackID.CP3))
			list.Add(new BackdropOptionData { text = Loc.Get("newgame.backdrop.cp3"), backdrop = ScenarioDefinition.BackdropStyle.CP3 });
		return list;
	}

	/// <summary>
	/// Carries the backdrop style on the option so the choice does not depend on its position in
	/// the list.
	/// </summary>
	class BackdropOptionData : Dropdown.OptionData
	{
		public ScenarioDefinition.BackdropStyle backdrop;
	}

	protected override void ReleaseGameObject()
	{
		Game.serv.keyboard.RemoveHandler(this);
		_keyhandler.Reset();
		_keyhandler = null;
	}

	GameObject GetAdvancedPanel()
	{
		return UIUtil.GetChild(_go, "Panel/Advanced");
	}

	int GetStartupSettingsIndex()
	{
		var to_child = UIUtil.GetChild(_go, "Panel/Options Panel/Dropdown");
		var dropdown = to_child.GetComponent<Dropdown>();
		return dropdown.value;
	}

	StartupSettings FindStartupSettings()
	{
		var set = Game.serv.globals.settings.newgame.startup;
		var index = GetStartupSettingsIndex();
		var san = set[index];
		// Falls back to the first entry when the selected slot holds null.
		return san != null ? san : set[0];
	}

	int GetBoardSettingsIndex()
	{
		var lot_panel = UIUtil.GetChild(_go, "Panel/Lot Size Panel/Dropdown");
		var lot_dropdown = lot_panel.GetComponent<Dropdown>();
		return lot_dropdown.value;
	}

	BoardDefinition FindBoardSettings()
	{
		var set = Game.serv.globals.settings.newgame.boards;
		var index = GetBoardSettingsIndex();
		var san = set[index];
		return san != null ? san : set[0];
	}

	ScenarioDefinition.BackdropStyle FindBackdropStyle()
	{
		var dropdown = UIUtil.GetChild(_go, "Panel/Advanced/Backdrop Panel/Dropdown").GetComponent<Dropdown>();
		var index = dropdown.value;
		var optidx = MathUtil.Clamp(index, 0, dropdown.options.Count);
		var opt = dropdown.options[optidx] as BackdropOptionData;
		// Options not built by MakeBackdropOptions fall back to the Default style.
		var style = opt != null ? opt.backdrop : ScenarioDefinition.BackdropStyle.Default;
		return style;
	}

	void OnDropDownsChanged(int value)
	{
		RefreshDropdownsAndDescription();
	}

	void RefreshDropdownsAndDescription()
	{
		var san = FindStartupSettings();
		var sbs = FindBoardSettings();
		string desc = Loc.Get(san.locdesc) + " " + Loc.Get(sbs.locdesc);
		if (_unlimited.isOn) desc += " " + Loc.Get("newgame.unlimited.desc");
		UIUtil.GetTextMesh(_go, "Panel/Description").text = desc;
	}

	void StartGame()
	{
		// Indices are saved before starting so the next new game reopens with the same difficulty
		// and lot size.
		Game.serv.saveload.player.prefs.game.lastdiffindex = GetStartupSettingsIndex();
		Game.serv.saveload.player.prefs.game.lastboardindex = GetBoardSettingsIndex();
		Game.serv.saveload.player.SavePrefs();

		string bldgname = (UIUtil.GetChild(_go, "Panel/Name Panel/Name Text").GetComponent<InputField>()).text;

		var san = FindStartupSettings();
		var sbs = FindBoardSettings();

		var config = new ScenarioConfig.NewGameParameters
		{
			bldgname = bldgname,
			rngseed = ParseRNG(),
			scenarioid = null,
			unlimited = _unlimited.isOn,
			randomevents = _randomevents.isOn,
			backdrop = FindBackdropStyle()
		};
		// The popup is closed before the start-session screen is pushed.
		var conf = ScenarioConfig.MakeForNewGame(san, sbs.def, config);
		OnClose();
		Game.serv.screens.Push(new GSStartSession(conf));
	}

	void OnClose()
	{
		Game.serv.dialogs.RemovePopup(this);
	}

	void OnEndEdit(string str)
	{
		// Escape used to leave the text field also reaches OnExitKey, so the next Escape is
		// swallowed instead of closing the dialog.
		_skipNextEscape = true;
	}

	void OnEnterKey()
	{
		// Enter clears the pending skip, so a later Escape closes the dialog normally.
		_skipNextEscape = false;
	}

	void OnExitKey()
	{
		if (_skipNextEscape)
		{
			_skipNextEscape = false;
		}
		else
		{
			OnClose();
		}
	}

	void OnNameEditClick()
	{
		_inputField.ActivateInputField();
	}

	void OnUnlimitedChanged(bool newvalue)
	{
		RefreshDropdownsAndDescription();
	}

	void OnSettings(bool newvalue)
	{
		var panel = GetAdvancedPanel();
		panel.SetActive(newvalue);
	}

	uint ParseRNG()
	{
		uint oldval = 0;
		// Empty, negative, non-numeric or out-of-range text leaves the seed at 0; e.g. "abc" or
		// "-5" gives 0.
		uint.TryParse(_rngField.text, out oldval);
		return oldval;
	}

	void OnEndEditRNG(string str)
	{
		var oldval = ParseRNG();
		// Rewrites the field with the parsed value so it shows the seed that will actually be
		// used.
		_rngField.text = oldval.ToString();
	}

	BasicKeyboardHandler _keyhandler;
	InputField _inputField;
	InputField _rngField;
	Toggle _unlimited;
	Toggle _advanced;
	Toggle _randomevents;

	bool _skipNextEscape;
}

}
