/*
 * Drives the running game through its UI to save from the HUD, quick-save with F5 and load from
 * the main menu, then checks the files on disk and the restored session. Every test begins with
 * StartNewGame, which starts the game on a fresh data folder, opens a new game and returns that
 * folder's saves path for file checks. The session sits in the static ctx, which is why the class
 * shares the "Game" collection and its tests run one at a time. Paths inside the load/save popup
 * are built by appending panel names to List.
 */
extern alias PlayerHost;
using System.IO;
using Game.Session.Board;
using Game.Services;
using Game.Util;
using UnityEngine;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // Saving from the HUD, quick-saving with F5 and loading from the main menu, through the Player.
    [Collection("Game")]
    public class SaveLoadTests
    {
        /// <summary>
        /// Prefix of the load/save popup's list; the new-save panel, the save file panel and the
        /// input field are reached by appending their names.
        /// </summary>
        const string List = "Load Save Popup/Panel/Body/Saves List/";

        static string StartNewGame()
        {
            // A new data folder per call keeps other tests' slots out of the saves folder that is
            // returned.
            var data = GameRun.NewDataFolder();
            GameRun.Start(data);
            // The 60 frames let the new session start before the caller acts on it.
            GameRun.Run("click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Panel/Ok Button", "frames 60");
            return Path.Combine(data, "saves");
        }

        [Fact]
        public void SaveWritesANewSlotOverwritesAfterAskingAndDeletes()
        {
            var saves = StartNewGame();
            GameRun.Run("click Clock/Save", "click " + List + "New Save Panel", "type " + List + "New Save Panel/Text/InputField Mine",
                        "click Load Save Popup/Panel/Load Save Button", "frames 2");
            Assert.True(File.Exists(Path.Combine(saves, "Mine.sion")) && File.Exists(Path.Combine(saves, "Mine.png")));

            // Picking the new slot, then the saved one, asks before writing over it.
            File.Delete(Path.Combine(saves, "Mine.png"));
            GameRun.Run("click Clock/Save", "click " + List + "New Save Panel");
            // With the new-save panel picked there is no slot to delete, so the Delete button is
            // off.
            Assert.False(UIUtil.GetButton(Host.Find("Load Save Popup"), "Panel/Delete Button").interactable);
            // A save without a screenshot leaves the new game's own screenshot to be shown again.
            GameRun.Run("click " + List + "Save File Panel", "click " + List + "New Save Panel");
            // A Unity object converts to true only when it exists, so this checks that a preview
            // texture is shown.
            Assert.True(UIUtil.GetUIComp<UnityEngine.UI.RawImage>(Host.Find("Load Save Popup"), "Panel/Preview Window/Image").texture);
            GameRun.Run("click " + List + "Save File Panel", "click Load Save Popup/Panel/Load Save Button");
            // Saving onto an existing slot asks first, with the localized overwrite text as the
            // popup body.
            Assert.Equal(Loc.Get("saveload.overwrite"), UIUtil.GetTextMesh(Host.Find("Ok Cancel Popup"), "Panel/Body").text);
            GameRun.Run("click Ok Cancel Popup/Panel/Ok Button", "frames 2");
            // The screenshot was deleted above, so its return shows that Ok really wrote the slot
            // again.
            Assert.True(File.Exists(Path.Combine(saves, "Mine.png")));

            GameRun.Run("click Clock/Save", "click " + List + "Save File Panel", "click Load Save Popup/Panel/Delete Button",
                        "click Ok Cancel Popup/Panel/Ok Button", "frames 2");
            Assert.False(File.Exists(Path.Combine(saves, "Mine.sion")));
            // Deleting a slot leaves the load/save popup open.
            Assert.NotNull(Host.Find("Load Save Popup"));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void F5SavesToTheFirstAutosaveSlotAndSaysSo()
        {
            var saves = StartNewGame();
            GameRun.Run("key F5", "frames 40");

            // The first autosave slot is named from the localized autosave name plus " 1".
            Assert.True(File.Exists(Path.Combine(saves, Loc.Get("hud.autosave.filename") + " 1.sion")));
            Assert.Contains(Loc.Get("ui.options.autosave.ticker", "filename", Loc.Get("hud.autosave.filename") + " 1"), Host.Ui("Ticker Panel"));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void LoadRestoresTheSavedSession()
        {
            StartNewGame();
            // Placed but not built, so the cash read next does not change because of it.
            ctx.board.CreateEntity("support-maintenance", new GridPos(0, 0), true);
            var (name, cash) = (ctx.scenario.bldgname, (int)ctx.sim.player.cash);
            // Quitting saves the game.
            GameRun.Run("click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button", "frames 5");
            Assert.Null(ctx);

            // The data folder is new, so the slot loaded here is the one the quit above wrote.
            GameRun.Run("click Menu Panel/Buttons/Load", "click " + List + "Save File Panel", "click Load Save Popup/Panel/Load Save Button", "frames 60");
            Assert.True(ctx.Initialized);
            Assert.Equal((name, cash), (ctx.scenario.bldgname, (int)ctx.sim.player.cash));
            Assert.Equal("support-maintenance", ctx.board.grid.FindEntityOrNull(new GridPos(0, 0)).config.template);
            Assert.Empty(Engine.errors);
        }
    }
}
