/*
 * The options dialog of the main menu and the HUD. It shows the options kept in GamePreferences:
 * music and effects volumes, autosave, the clock and number formats, the heat map colours, the
 * interface scale, the language and, on desktop, the screen resolution. Every change is saved to
 * the preferences at once; volumes, language and resolution also take effect at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Services.Filesystem;
using Game.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.UI.Popups {
    /// <summary>
    /// Keeps no copy of the settings: every control starts from the stored preferences and every
    /// handler writes straight back into them through prefs.
    /// </summary>
    public class OptionsPopup : BasePopup {
        /// <summary>
        /// Interface scale range, in percent.
        /// </summary>
        const float MIN_UISCALE = 75f;
        const float MAX_UISCALE = 150f;

        /// <summary>
        /// Shown in each number format as its option text.
        /// </summary>
        const int SAMPLE_NUMBER = 1234567;

        public OptionsPopup() {

        }

        /// <summary>
        /// Looked up on each use rather than cached, so reads and writes always go to the
        /// preferences object the save service holds at that moment; Save then writes that object
        /// out.
        /// </summary>
        GamePreferences prefs { get { return Game.serv.saveload.player.prefs.game; } }

        protected override GameObject CreateAndAttachGameObject() {
            return UIUtil.MakeUIPrefab(UIPrefab.Options, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject() {
            // Every control is found by its path under this container; RefreshLabels looks the
            // same container up again for the labels.
            var container = UIUtil.GetChild(_go, "Panel/Container/Options");

            // Each control gets its value before its listener, so showing the dialog saves nothing.
            InitSlider(container, "Music Slider", 0f, 1f, prefs.music, OnMusic);
            InitSlider(container, "Effects Slider", 0f, 1f, prefs.sfx, OnEffects);
            InitToggle(container, "Autosave Toggle", prefs.autosave, OnAutosave);
            InitToggle(container, "Clock Toggle", prefs.timeformat == GamePreferences.TimeFormat._24_HOUR, OnClock);
            // The dropdown index and the enum value are used as each other here and in
            // OnNumberFormat. That holds as long as the enum's values run 0, 1, 2 and so on,
            // because Enum.GetValues lists them in ascending order.
            InitDropdown(container, "Number Format Dropdown", MakeNumberFormatOptions(), (int)prefs.numberformat, OnNumberFormat);
            // The same index-to-enum rule applies here: Enum.GetNames lists the names in value
            // order, and OnOverlayColors casts the index straight back.
            InitDropdown(container, "Overlay Colors Dropdown", MakeOverlayColorOptions(), (int)prefs.overlaycolors, OnOverlayColors);
            InitSlider(container, "UI Scale Slider", MIN_UISCALE, MAX_UISCALE, prefs.uiscale, OnUIScale);
            // The entries and the selected index both follow the order of
            // LocalizationService.LANGUAGES, so OnLanguage can map an index straight back to its
            // language.
            InitDropdown(container, "Language Dropdown", LocalizationService.LANGUAGES.Select(Loc.LanguageName).ToList(),
                Array.IndexOf(LocalizationService.LANGUAGES, Game.serv.loc.language), OnLanguage);

            // Resolutions only apply to desktop windows.
            var resolutions = Screen.resolutions;
            // Each entry reads like "1920 x 1080" and sits at the same index as its
            // Screen.resolutions element; OnResolution reads that array again by the same index.
            InitDropdown(container, "Resolution Dropdown", resolutions.Select(res => res.width + " x " + res.height).ToList(),
                FindResolutionIndex(resolutions), OnResolution);
            InitToggle(container, "Fullscreen Toggle", prefs.fullscreen, OnFullscreen);
            // Both controls are still filled and hooked up when hidden, so on other platforms they
            // only go out of sight.
            UIUtil.GetChild(container, "Resolution Dropdown").SetActive(Game.settings.isDesktop);
            UIUtil.GetChild(container, "Fullscreen Toggle").SetActive(Game.settings.isDesktop);

            UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);

            RefreshLabels();
            // Without this, a language change would leave the labels in the old language until the
            // dialog was reopened. ReleaseGameObject removes the subscription again.
            Game.serv.loc.OnLanguageChanged.Add(RefreshLabels);
        }

        protected override void ReleaseGameObject() {
            // Undoes the subscription made in InitializeGameObject, so the service keeps no
            // handler into a dialog that has been released.
            Game.serv.loc.OnLanguageChanged.Remove(RefreshLabels);
        }

        void RefreshLabels() {
            var container = UIUtil.GetChild(_go, "Panel/Container/Options");
            UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("ui.options.title");
            UIUtil.GetTextMesh(container, "Music Slider/Label").text = Loc.Get("ui.options.music");
            UIUtil.GetTextMesh(container, "Effects Slider/Label").text = Loc.Get("ui.options.sfx");
            UIUtil.GetTextMesh(container, "Autosave Toggle/Label").text = Loc.Get("ui.options.autosave");
            UIUtil.GetTextMesh(container, "Clock Toggle/Label").text = Loc.Get("ui.options.clock24");
            UIUtil.GetTextMesh(container, "Number Format Dropdown/Label").text = Loc.Get("ui.options.numberformat");
            UIUtil.GetTextMesh(container, "Overlay Colors Dropdown/Label").text = Loc.Get("ui.options.overlaycolors");
            UIUtil.GetTextMesh(container, "UI Scale Slider/Label").text = Loc.Get("ui.options.uiscale");
            UIUtil.GetTextMesh(container, "Language Dropdown/Label").text = Loc.Get("ui.options.language");
            UIUtil.GetTextMesh(container, "Resolution Dropdown/Label").text = Loc.Get("ui.options.resolution");
            UIUtil.GetTextMesh(container, "Fullscreen Toggle/Label").text = Loc.Get("ui.options.fullscreen");
            UIUtil.GetTextMesh(_go, "Panel/Close Button/Text").text = Loc.Get("button.close");
        }

        void InitSlider(GameObject container, string name, float min, float max, float value, UnityAction<float> listener) {
            var slider = UIUtil.GetUIComp<Slider>(container, name);
            slider.minValue = min;
            slider.maxValue = max;
            slider.value = value;
            slider.onValueChanged.SetListener(listener);
        }

        void InitToggle(GameObject container, string name, bool value, UnityAction<bool> listener) {
            var toggle = UIUtil.GetUIComp<Toggle>(container, name);
            toggle.isOn = value;
            toggle.onValueChanged.SetListener(listener);
        }

        void InitDropdown(GameObject container, string name, List<string> options, int value, UnityAction<int> listener) {
            var dropdown = UIUtil.GetUIComp<Dropdown>(container, name);
            // Clearing first means only the given options are listed, not whatever the prefab or
            // an earlier call left in the dropdown.
            dropdown.options.Clear();
            dropdown.AddOptions(options);
            dropdown.value = value;
            dropdown.onValueChanged.SetListener(listener);
        }

        List<string> MakeNumberFormatOptions() {
            var formats = (GamePreferences.NumberFormat[])Enum.GetValues(typeof(GamePreferences.NumberFormat));
            // A throwaway GamePreferences with only numberformat set supplies each format's number
            // format info. The same sample number is then formatted with "n", so the entries
            // differ only in their separators.
            return formats.Select(format => SAMPLE_NUMBER.ToString("n", new GamePreferences { numberformat = format }.GetCurrentNumberFormat())).ToList();
        }

        List<string> MakeOverlayColorOptions() {
            var names = Enum.GetNames(typeof(GamePreferences.OverlayColors));
            // Each enum name is lowercased and appended to the key prefix, so every overlay colour
            // member needs a matching localization key.
            return names.Select(name => Loc.Get("ui.options.overlaycolors." + name.ToLowerInvariant())).ToList();
        }

        /// <summary>
        /// The saved resolution, or the largest one when none was saved or it is not offered.
        /// </summary>
        int FindResolutionIndex(Resolution[] resolutions) {
            // Matches on width and height only. Several entries can share a size, for example at
            // different refresh rates, and then the first of them is picked.
            int index = Array.FindIndex(resolutions, res => res.width == prefs.width && res.height == prefs.height);
            // An empty array also gives -1 here.
            return index >= 0 ? index : resolutions.Length - 1;
        }

        void Save() {
            // Each handler writes the whole preferences, not only the field that changed.
            Game.serv.saveload.player.SavePrefs();
        }

        void OnMusic(float value) {
            prefs.music = value;
            Game.serv.audio.SetMusicVolume(value);
            Save();
        }

        void OnEffects(float value) {
            prefs.sfx = value;
            Game.serv.audio.SetSFXVolume(value);
            Save();
        }

        void OnAutosave(bool value) {
            prefs.autosave = value;
            Save();
        }

        void OnClock(bool value) {
            // A checked toggle means the 24-hour clock and an unchecked one the 12-hour clock, the
            // same mapping InitializeGameObject uses to set the toggle.
            prefs.timeformat = value ? GamePreferences.TimeFormat._24_HOUR : GamePreferences.TimeFormat._12_HOUR;
            Save();
        }

        void OnNumberFormat(int index) {
            prefs.numberformat = (GamePreferences.NumberFormat)index;
            Save();
        }

        void OnOverlayColors(int index) {
            prefs.overlaycolors = (GamePreferences.OverlayColors)index;
            Save();
        }

        void OnUIScale(float value) {
            // The scale is only stored here; this handler does not apply it.
            prefs.uiscale = value;
            Save();
        }

        void OnLanguage(int index) {
            // The choice is stored and saved before the switch, so it is kept on disk even if
            // switching languages fails.
            prefs.language = LocalizationService.LANGUAGES[index];
            Save();
            Game.serv.loc.SetLanguage(prefs.language);
        }

        void OnResolution(int index) {
            var res = Screen.resolutions[index];
            // Keeps the current fullscreen flag and changes only the size.
            prefs.SetResolution(res.width, res.height, prefs.fullscreen);
            Save();
        }

        void OnFullscreen(bool value) {
            // Keeps the current window size and changes only the fullscreen flag; Screen.width and
            // Screen.height can differ from the resolution saved in the preferences.
            prefs.SetResolution(Screen.width, Screen.height, value);
            Save();
        }
    }
}
