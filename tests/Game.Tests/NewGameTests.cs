extern alias PlayerHost;
using System.Linq;
using Game.Screens;
using Game.Services;
using Game.Session;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Util;
using MideTra.Serializer;
using UnityEngine;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // A new game from the main menu, its session's clock and money, and quitting back.
    [Collection("Game")]
    public class NewGameTests
    {
        // Starts the game and a new game on the popup's choices; returns the log.
        static string StartNewGame(params string[] choices)
        {
            var log = GameRun.Start();
            log += GameRun.Run("click Menu Panel/Buttons/Start");
            log += GameRun.Run(choices);
            return log + GameRun.Run("click New Game Popup/Panel/Panel/Ok Button", "frames 60");
        }

        // Runs at fast speed up to the next day's budget popup, which pauses the clock, and closes it.
        static string RunToNextDay()
        {
            int day = ctx.clock.currentDayNumber;
            var log = GameRun.Run("click Clock/SpeedButton3");
            while (ctx.clock.currentDayNumber == day)
                log += Host.RunFrames(300);
            Assert.True(ctx.clock.paused);
            return log + GameRun.Run("click Budget Dialog/Panel/Close Button");
        }

        static string Text(string path) => Host.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;

        [Fact]
        public void NewGameRunsItsDaysAndQuitsToTheMainMenu()
        {
            var log = StartNewGame("slide New Game Popup/Panel/Options Panel/Dropdown 1", "type New Game Popup/Panel/Name Panel/Name Text Test Tower",
                                   "click New Game Popup/Panel/Advanced Toggle", "type New Game Popup/Panel/Advanced/RNG Seed/RNG Panel/Name Text 7");
            var session = ctx;
            Assert.IsType<GSStartSession>(serv.screens.Peek());
            Assert.True(session.Initialized);
            Assert.Equal(("Test Tower", 7u), (session.scenario.bldgname, session.scenario.rngseed));
            Assert.Equal(serv.globals.settings.newgame.startup[1].startingMoney, (int)session.sim.player.cash);
            Assert.Equal(Loc.FormatNumber(100000), Text("Clock/MoneyText"));

            // Space pauses; 2 runs fast.
            log += GameRun.Run("key Space");
            Assert.True(session.clock.isPausedByUI);
            log += GameRun.Run("key Alpha2");
            Assert.Equal((false, 10f), (session.clock.paused, session.clock.speedMultiplier));

            // Each day costs the support office's upkeep (50) and the closets' utilities (20 + 5).
            for (int day = 1; day <= 3; day++)
            {
                log += RunToNextDay();
                Assert.Equal(day, session.clock.currentDayNumber);
                Assert.Equal(100000 - 75 * day, (int)session.sim.player.cash);
                Assert.Equal(Loc.FormatNumber(100000 - 75 * day), Text("Clock/MoneyText"));
                Assert.Equal(Loc.TimeFromHourOfDay(session.clock.currentHourOfDayF), Text("Clock/Clock/TimeText"));
            }

            // Escape with nothing open asks to quit as well; Cancel stays in the game. On seed 7 it
            // rains, and the rain's hint would take the Escape first.
            log += GameRun.Run("click One Time Hint Panel/Close Button", "key Escape", "click Ok Cancel Popup/Panel/Cancel Button");
            Assert.Same(session, ctx);
            log += GameRun.Run("click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button");
            Assert.IsType<GSMainMenu>(serv.screens.Peek());
            Assert.Null(ctx);
            Assert.Null(session.sim);
            // Quitting saved the game, so Load is on.
            Assert.True(Host.Find("Main Menu/Menu Panel/Buttons/Load").GetComponent<UnityEngine.UI.Button>().interactable);

            // A second new game starts clean, on the difficulty chosen last time.
            log += GameRun.Run("click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Panel/Ok Button", "frames 60");
            Assert.NotSame(session, ctx);
            Assert.Equal((0, 100000), (ctx.clock.currentDayNumber, (int)ctx.sim.player.cash));
            Assert.DoesNotContain("error", log.ToLowerInvariant());
            Assert.DoesNotContain("Exception", log);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void HudLoansTakesALoanAndRepaysItInFull()
        {
            StartNewGame();
            var player = ctx.sim.player;
            int cash = (int)player.cash;
            const string card = "Loans Dialog/Panel/Scroll View/Contents/Loan Card/Accept Button";
            GameRun.Run("click Clock/LoanButton", "click " + card);
            Assert.Equal(cash + 25000, (int)player.cash);
            Assert.Single(ctx.sim.economy.GetActiveLoansUnsafe());

            // The same button now repays, after asking, what is still owed: 10 days of 2,750.
            GameRun.Run("click " + card, "click Ok Cancel Popup/Panel/Ok Button");
            Assert.Equal(cash + 25000 - 27500, (int)player.cash);
            Assert.Empty(ctx.sim.economy.GetActiveLoansUnsafe());
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void StartupLevelLaysTwoFloorsAndPlacesTheFiveStartingPiecesBuilt()
        {
            StartNewGame();
            var grid = ctx.board.grid;

            // Rows 0 and -1, from x -9 to 7.
            int floors = 0;
            grid.ForEachGridCellWithFloor(cell => floors++);
            Assert.Equal(34, floors);
            Assert.True(grid.FindGridCellOrNull(new GridPos(-9, -1)).hasFloor);
            Assert.False(grid.FindGridCellOrNull(new GridPos(8, 0)).hasFloor);
            var placed = new[] { ("path-stairs", -9, -1), ("support-construction", -5, -1), ("closet-powermeter-l1", 6, -1),
                                 ("closet-electrical", 7, 0), ("spawner-busstop", grid.mapleft + 1, 0) };
            foreach (var (template, x, y) in placed)
            {
                var e = ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template).Single();
                Assert.Equal(new GridPos(x, y), e.components.placement.GetGridPosition());
                Assert.False(e.components.placement.NeedsToBeBuilt());
            }
            Assert.Equal(new GridPos(grid.mapleft + 1, 0), ctx.sim.spawners.GetDefaultSpawnPoint());
        }

        [Fact]
        public void DailyMoneyBooksBuiltUnitsCostsAndUtilitiesAndTopsUpUnlimited()
        {
            StartNewGame();
            var player = ctx.sim.player;
            // Placed but not built, so it costs nothing yet.
            ctx.board.CreateEntity("support-maintenance", new GridPos(0, 0), true);
            int start = (int)player.cash;

            RunToNextDay();
            var day = player.history.today;
            Assert.Equal(start, (int)day.start);
            Assert.Equal(-50, day.entries.Where(e => e.reason == Reason.OtherOpx).Sum(e => e.amount));
            Assert.Equal(-25, day.entries.Where(e => e.reason == Reason.Utilities).Sum(e => e.amount));
            Assert.Equal(start - 75, (int)player.cash);
            Assert.Equal(start - 75, (int)day.current);

            ctx.scenario.unlimited = true;
            RunToNextDay();
            Assert.Equal(serv.globals.settings.cheats.unlimited.cash, (int)player.cash);
        }

        [Fact]
        public void ClockTurnsOneDayPerMidnightCrossedAndStandsStillWhilePaused()
        {
            Engine.Reset();
            serv = new ServiceContext { serializer = new Serializer(), globals = new GlobalSettingsService() };
            serv.globals.Initialize();
            var clock = new GameClock();
            clock.Initialize(new SessionContext());
            int days = 0, alarms = 0;
            clock.onDayChange.Add(() => days++);
            clock.ScheduleDailyAlarm(0.01f, () => alarms++);
            var step = Engine.frameStep;
            try
            {
                // Six hours a frame from 8:00: 14:00, 20:00, then 2:00 on day 1.
                Engine.frameStep = 6 * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
                for (int i = 0; i < 2; i++)
                    Tick(clock);
                Assert.Equal((0, 0, 20), (days, alarms, clock.currentHourOfDay));
                Tick(clock);
                Assert.Equal((1, 1, 1, 2), (days, alarms, clock.currentDayNumber, clock.currentHourOfDay));

                clock.Pause(this);
                Tick(clock);
                Assert.Equal(2, clock.currentHourOfDay);
                clock.Unpause(this);

                // One long frame across two midnights turns two days.
                Engine.frameStep = 2 * GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
                Tick(clock);
                Assert.Equal((3, 3), (days, clock.currentDayNumber));

                // An hourly range fires up to its end hour only; one hourly alarm fires each hour. New
                // alarms count from the frame after the one that sorts them in.
                int inrange = 0, hourly = 0;
                clock.ScheduleHourlyAlarmRange(14, 16, () => inrange++);
                clock.ScheduleHourlyAlarm(0.5875806f, () => hourly++);
                Engine.frameStep = GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
                Tick(clock);
                hourly = 0;
                for (int i = 0; i < 24; i++)
                    Tick(clock);
                Assert.Equal((3, 24), (inrange, hourly));
            }
            finally
            {
                Engine.frameStep = step;
            }
        }

        static void Tick(GameClock clock)
        {
            Engine.RunFrame();
            clock.Update();
        }
    }
}
