using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using Game.Systems.Events;
using MideTra.Serializer;
using Xunit;

namespace Game.Tests
{
    // Entities made from the shipped templates, as the board makes, finds and saves them.
    [Collection("Game")]
    public class EntityTests
    {
        // The managers entities live among, started as SessionContext starts them, on an empty
        // board; errors lists what the serializer reports about the shipped data.
        internal static SessionContext StartBoard(List<string> errors)
        {
            global::Game.Game.settings = new GameSettings();
            var serializer = new Serializer();
            serializer.ErrorOnSpuriousData = (name, data) => errors.Add(name);
            serializer.ErrorOnUnexpectedCollections = name => errors.Add(name);
            serializer.ErrorOnUnknownTypes = (name, data) => errors.Add(name);
            var serv = new ServiceContext { serializer = serializer, globals = new GlobalSettingsService(), mods = new ModsService() };
            global::Game.Game.serv = serv;
            serv.globals.Initialize();

            var ctx = new SessionContext();
            global::Game.Game.ctx = ctx;
            ctx.scenario = new ScenarioConfig { rngseed = 7, startup = new StartupSettings(), board = new BoardSettings {
                board = new BoardBoundaries { left = -20, right = 20, bottom = -4, top = 12 },
                lot = new LotBoundaries { left = -20, right = 20, bottom = -4, top = 12, floorspacecap = 10000 } } };
            (ctx.events = new EventBus()).Initialize(ctx);
            (ctx.clock = new GameClock()).Initialize(ctx);
            (ctx.materials = new MaterialManager()).Initialize(ctx);
            (ctx.layouts = new LayoutManager()).Initialize(ctx);
            (ctx.entityman = new EntityManager()).Initialize(ctx);
            // Of the board, the grid, the ranges and the nav that entities and paths use; of the
            // backdrop, only its recolouring of new floor sprites is reached.
            var board = ctx.board = new BoardManager();
            (board.grid = new Grid()).Initialize(board);
            (board.ranges = new RangeTracker()).Initialize(board);
            (board.nav = new NavManager()).Initialize(board);
            ctx.backdrop = new BackdropManager();
            return ctx;
        }

        [Fact]
        public void EntityFromTemplateIsFoundByIdAndPositionAndSurvivesSaveAndLoad()
        {
            var errors = new List<string>();
            var ctx = StartBoard(errors);
            Assert.Empty(errors);

            var pos = new GridPos(2, 0);
            var office = ctx.board.CreateEntity("office-level-one-b", pos, true);
            Assert.Same(office, ctx.entityman.Find(office.id));
            Assert.Same(office, ctx.board.grid.FindEntityOrNull(pos.Add(3, 0)));
            Assert.Contains(office, ctx.entityman.GetCachedEntitiesByTemplateUnsafe("office-level-one-b"));
            Assert.Contains(office, ctx.entityman.GetCachedUnitsByTagUnsafe("office"));
            Assert.NotNull(office.components.office);
            Assert.NotNull(office.data.placement);
            Assert.Null(office.components.peep);

            // Backdrop pieces are made with id 0 and never registered.
            var piece = ctx.entityman.CreateByName("backdrop-cloud-small", 0);
            Assert.Null(ctx.entityman.Find(0));
            Assert.DoesNotContain(piece, ctx.entityman.GetAllEntities());
            Assert.Null(ctx.entityman.CreateByName("no-such-template"));

            // Saved as a save file holds it, and made again with its id; new ids go on past it.
            var saved = MideTra.SION.SION.Parse(MideTra.SION.SION.Print(ctx.entityman.Save())) as System.Collections.Hashtable;
            ctx.board.DestroyEntity(office, false, "test");
            Assert.Null(ctx.entityman.Find(office.id));
            Assert.Null(ctx.board.grid.FindEntityOrNull(pos));
            Assert.True(office.destroyed);

            ctx.entityman.Load(saved);
            var loaded = ctx.entityman.Find(office.id);
            Assert.Equal("office-level-one-b", loaded.config.template);
            Assert.Equal(pos, loaded.data.placement.gridpos);
            Assert.True(loaded.enabled);
            Assert.True(ctx.entityman.CreateByName("office-level-one-b").id > office.id);
            Assert.Empty(errors);
        }
    }
}
