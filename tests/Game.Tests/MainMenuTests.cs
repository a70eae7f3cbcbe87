/*
 * Starts the game through GameRun and checks the main menu through Host.Find object paths, the
 * services on serv and the files in a data folder. Several tests write files into a fresh folder
 * from GameRun.NewDataFolder before GameRun.Start(data), so that startup reads them, and others
 * start on the default folder. Some lists on screen are compared item by item, in order, against
 * the settings they are built from, with Children giving the rows in order. Two tests start twice
 * on one folder to check what the first run left behind.
 */
extern alias PlayerHost;
using System.IO;
using System.Linq;
using Game.Screens;
using Game.Services;
using Game.Services.Platform;
using Game.UI;
using Game.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // The main menu's jobs, clicked through the Player as a user does.
    [Collection("Game")]
    public class MainMenuTests
    {
        /// <summary>
        /// Enumerating a Transform yields its direct children in sibling order, so the resulting
        /// array keeps the order in which the UI lists them.
        /// </summary>
        static Transform[] Children(string path) => Host.Find(path).transform.Cast<Transform>().ToArray();

        [Fact]
        public void StartShowsTheMainMenuWithNoError()
        {
            // Start returns the startup log. It must report that the services came up, and it must
            // hold neither "Error" nor "Exception".
            var log = GameRun.Start();

            Assert.Contains("Services initialized.", log);
            Assert.DoesNotContain("Error", log);
            Assert.DoesNotContain("Exception", log);
            Assert.IsType<GSMainMenu>(serv.screens.Peek());
            // activeInHierarchy is true only when the Start button and every one of its parents
            // are active.
            Assert.True(Host.Find("Main Menu/Menu Panel/Buttons/Start").activeInHierarchy);
        }

        [Fact]
        public void StartCopiesTheBetaDataIntoADataFolderWithoutSubfoldersKeepingItsFiles()
        {
            var data = GameRun.NewDataFolder();
            // The beta folder sits next to the data folder, with the same name plus " Beta". At
            // start the data folder holds one file and no subfolder.
            Directory.CreateDirectory(Path.Combine(data + " Beta", "old"));
            File.WriteAllText(Path.Combine(data, "a.txt"), "current");
            File.WriteAllText(Path.Combine(data + " Beta", "a.txt"), "beta");
            File.WriteAllText(Path.Combine(data + " Beta", "old", "b.txt"), "beta");

            GameRun.Start(data);

            // a.txt exists in both folders, and the data folder keeps its own copy, not the beta
            // one.
            Assert.Equal("current", File.ReadAllText(Path.Combine(data, "a.txt")));
            // The beta subfolder "old" and its file are copied in.
            Assert.True(File.Exists(Path.Combine(data, "old", "b.txt")));
        }

        [Fact]
        public void StartOpensTheNewGamePopupWithTheSettingsChoicesAndEscapeClosesIt()
        {
            GameRun.Start();
            GameRun.Run("click Menu Panel/Buttons/Start");

            // The new-game settings feed both dropdowns, and each option must be the localized
            // locname of its entry, in the same order.
            var newgame = serv.globals.settings.newgame;
            var difficulties = Host.Find("New Game Popup/Panel/Options Panel/Dropdown").GetComponent<Dropdown>().options;
            var lots = Host.Find("New Game Popup/Panel/Lot Size Panel/Dropdown").GetComponent<Dropdown>().options;
            Assert.Equal(newgame.startup.Select(s => Loc.Get(s.locname)), difficulties.Select(o => o.text));
            Assert.Equal(newgame.boards.Select(b => Loc.Get(b.locname)), lots.Select(o => o.text));

            GameRun.Run("key Escape");
            Assert.Null(serv.dialogs.TopPopupUnsafe);
            // Host.Find may give null once the popup is gone, and ?? false treats a missing popup
            // as inactive.
            Assert.False(Host.Find("New Game Popup")?.activeInHierarchy ?? false);
        }

        [Fact]
        public void LoadListsTheSavesNewestFirstAndIsDisabledWithNone()
        {
            GameRun.Start();
            // This check runs before any save file is written, and with no save listed the Load
            // button must not be interactable.
            Assert.False(Host.Find("Main Menu/Menu Panel/Buttons/Load").GetComponent<Button>().interactable);

            var data = GameRun.NewDataFolder();
            var saves = Directory.CreateDirectory(Path.Combine(data, "saves")).FullName;
            File.WriteAllText(Path.Combine(saves, "older.sion"), "{}");
            // Setting the older file's write time back a day makes the expected order rest on
            // write time, not on the order the files were written or on their names.
            File.SetLastWriteTime(Path.Combine(saves, "older.sion"), System.DateTime.Now.AddDays(-1));
            File.WriteAllText(Path.Combine(saves, "newer.sion"), "{}");
            GameRun.Start(data);
            GameRun.Run("click Menu Panel/Buttons/Load");

            var slots = Children("Load Save Popup/Panel/Body/Saves List").Select(t => t.GetComponent<SaveSlot>().saveId);
            // The slot ids are the file names without the .sion extension.
            Assert.Equal(new[] { "newer", "older" }, slots);
        }

        [Fact]
        public void ScenariosListsTheDefinitionsInDisplayOrderWithTheirRequirements()
        {
            GameRun.Start();
            GameRun.Run("click Menu Panel/Buttons/Scenarios");

            var entries = Children("Scenario Popup/Panel/Body/Saves List").Select(t => t.GetComponent<ScenarioSlot>()).ToArray();
            Assert.Equal(serv.scenarios.settings.displayorder, entries.Select(e => e.def.id));

            // A locked scenario is listed grey; selected, it shows its requirements and can't be loaded.
            var locked = entries.First(e => !e.def.reqs.AllSatisfied());
            // The colour code is looked for as a substring of the entry's rich text.
            Assert.Contains("808080", UIUtil.GetTextMesh(locked.gameObject, "Text").text);
            // The entry is clicked straight through EventSystem, not through a GameRun command.
            EventSystem.Click(locked.gameObject);
            var description = Host.Find("Scenario Popup/Panel/Description Body/Container/Description").GetComponent<TMPro.TextMeshProUGUI>().text;
            // The description must hold the explanation of the scenario's first requirement.
            Assert.Contains(locked.def.reqs[0].Explain().text, description);
            Assert.False(Host.Find("Scenario Popup/Panel/Load Button").GetComponent<Button>().interactable);
        }

        [Fact]
        public void TutorialListsTheTutorialsAndHidesThoseOfPacksNotOwned()
        {
            GameRun.Start();
            var tutorials = serv.tutorial.settings.tutorials;
            // The tutorial settings are changed before the popup opens, so the popup is built from
            // them. The second tutorial then hides, which requires that pack EP1 is not owned in
            // this run.
            tutorials[1].packreq = PackID.EP1;
            GameRun.Run("click Other Panel/Buttons/Tutorial");

            var rows = Children("Tutorials Popup/Panel/Choices");
            Assert.True(rows[0].gameObject.activeSelf);
            Assert.Equal(Loc.Get(tutorials[0].locname), UIUtil.GetTextMesh(rows[0].gameObject, "Button/Text").text);
            Assert.False(rows[1].gameObject.activeSelf);
        }

        [Fact]
        public void OptionsSavesAChangeThatTheNextStartReadsBack()
        {
            var data = GameRun.NewDataFolder();
            GameRun.Start(data);
            // A new data folder counts as the first session.
            Assert.True(serv.saveload.isFirstSession);
            // The slider is set to 0.25, and Quit ends the run with that setting stored in the
            // folder.
            GameRun.Run("click Other Panel/Buttons/Options", "slide Options Popup/Panel/Container/Options/Music Slider 0.25",
                        "click Other Panel/Buttons/Quit");

            GameRun.Start(data);
            // The second start on the same folder is session number 2.
            Assert.Equal(2, serv.saveload.sessionNumber);
            Assert.False(serv.saveload.isFirstSession);
            GameRun.Run("click Other Panel/Buttons/Options");
            // 0.25 is exact in a float, so an exact equality check holds.
            Assert.Equal(0.25f, Host.Find("Options Popup/Panel/Container/Options/Music Slider").GetComponent<Slider>().value);
        }

        [Fact]
        public void ModsShowsOnlyWhenModdingIsEnabledAndTheLinksPrintTheirAddress()
        {
            GameRun.Start();

            // The Mods button shows exactly when modding is enabled, and the BG button shows
            // exactly when there are several backgrounds.
            Assert.Equal(serv.mods.IsModdingEnabled, Host.Find("Main Menu/Other Panel/Buttons/Mods").activeSelf);
            Assert.Equal(MenuBackgroundUtil.HasMultipleBackgrounds, Host.Find("Main Menu/Logo Panel/BG Button").activeSelf);
            // The link click's output must hold "OpenURL: " followed by the URL constant.
            Assert.Contains("OpenURL: " + GameSettings.MIDETRA_URL, GameRun.Run("click Version Panel/MideTra Button"));
        }

        [Fact]
        public void QuitEndsTheProgramWithTheServicesReleased()
        {
            GameRun.Start();
            // The services object is kept before quitting because serv is null afterwards, and the
            // kept reference shows that its loc was released.
            var services = serv;
            GameRun.Run("click Other Panel/Buttons/Quit");

            Assert.True(Engine.quitRequested);
            Assert.Null(serv);
            Assert.Null(services.loc);
            Assert.Empty(Engine.errors);
        }
    }
}
