extern alias PlayerHost;
using System.Collections;
using System.Linq;
using Game.Screens;
using Game.Services.Filesystem;
using Game.Session.Board;
using MideTra.SION;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // Entities of a new game, made from the shipped templates as the board makes, finds and saves
    // them.
    [Collection("Game")]
    public class EntityTests
    {
        static void RunUntilSessionReady()
        {
            for (int i = 0; i < 300 && !(ctx != null && ctx.Initialized); i++)
                Host.RunFrames(1);
            Assert.True(ctx.Initialized);
        }

        // Starts a new game from the main menu with the first difficulty and lot size.
        internal static void StartNewGame()
        {
            GameRun.Start();
            GameRun.Run("click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Panel/Ok Button");
            RunUntilSessionReady();
        }

        [Fact]
        public void EntityFromTemplateIsFoundByIdAndPositionAndSurvivesSaveAndLoad()
        {
            StartNewGame();
            // The new board's stairs stand at (-9, -1), four cells wide and two high; backdrop
            // pieces are made with id 0 and never registered.
            var stairs = ctx.board.grid.FindEntityOrNull(new GridPos(-6, 0));
            Assert.Equal("path-stairs", stairs.config.template);
            Assert.Same(stairs, ctx.entityman.Find(stairs.id));
            Assert.DoesNotContain(ctx.entityman.GetAllEntities(), e => e.config.template.StartsWith("backdrop-"));
            Assert.Null(ctx.entityman.CreateByName("no-such-template"));

            var pos = new GridPos(-2, 0);
            var office = ctx.board.CreateEntity("office-level-one-b", pos, true);
            Assert.Same(office, ctx.entityman.Find(office.id));
            Assert.Same(office, ctx.board.grid.FindEntityOrNull(pos.Add(3, 0)));
            Assert.Contains(office, ctx.entityman.GetCachedUnitsByTagUnsafe("office"));
            Assert.NotNull(office.components.office);

            // Saved and loaded as a save file is, the office comes back with its id and cells.
            var data = SION.Parse(SION.Print(ctx.CreateSaveFile("entities").data)) as Hashtable;
            serv.screens.Pop();
            serv.screens.Push(new GSStartSession(new SaveFile("entities", data)));
            RunUntilSessionReady();
            var loaded = ctx.entityman.Find(office.id);
            Assert.NotSame(office, loaded);
            Assert.Equal("office-level-one-b", loaded.config.template);
            Assert.Same(loaded, ctx.board.grid.FindEntityOrNull(pos));
            Assert.True(ctx.entityman.CreateByName("office-level-one-b").id > office.id);

            ctx.board.DestroyEntity(loaded, true, "test");
            Assert.True(loaded.destroyed);
            Assert.Null(ctx.entityman.Find(office.id));
            Assert.Null(ctx.board.grid.FindEntityOrNull(pos));
        }
    }
}
