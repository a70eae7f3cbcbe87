/*
 * Builds a session by hand, without the Player or any scene, to check money arithmetic, goal
 * tracking through prestige, prestige parts and decay, and random events. StartSession puts a new
 * ServiceContext and SessionContext into the static Game.serv and Game.ctx, loads the shipped
 * settings, applies an optional tune, then initializes the events, clock, goal tracker, player,
 * prestige and random events. Dispose clears both statics after each test. The random events test
 * steps the engine one sim minute per frame and restores the frame step afterwards.
 */
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Systems.Values;
using MideTra.Serializer;
using MideTra.Util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Rules of the session simulation: money, goals, prestige and random events.
    [Collection("Game")]
    public class SessionRulesTests : System.IDisposable
    {
        // The session is static: the tests that start the game after these find none.
        public void Dispose()
        {
            // xUnit disposes the class instance after every test, so the statics never outlive the
            // test that set them.
            global::Game.Game.ctx = null;
            global::Game.Game.serv = null;
        }

        // The session pieces these rules use, started as SessionContext and SimManager start them,
        // under the shipped global settings.
        static SessionContext StartSession(bool randomevents, System.Action<GlobalSettings> tune = null)
        {
            var serv = new ServiceContext { serializer = new Serializer(), globals = new GlobalSettingsService(), scenarios = new ScenarioService() };
            global::Game.Game.serv = serv;
            serv.globals.Initialize();
            serv.scenarios.OnScenarioGameStartedOrLoaded = new Listeners<ScenarioService.Type, ScenarioDefinition>();
            // The tune runs after the shipped settings load, so its changes override them before
            // any session piece reads them.
            tune?.Invoke(serv.globals.settings);

            var ctx = new SessionContext();
            global::Game.Game.ctx = ctx;
            // A fixed seed of 7 makes the random events repeat from run to run.
            ctx.scenario = new ScenarioConfig { randomevents = randomevents, rngseed = 7, startup = new StartupSettings() };
            ctx.events = new EventBus();
            ctx.events.Initialize(ctx);
            ctx.clock = new GameClock();
            ctx.clock.Initialize(ctx);
            ctx.goal = new GoalTracker();
            ctx.goal.Initialize(ctx);

            var sim = ctx.sim = new SimManager();
            // The player only hooks the business day, which these rules never reach.
            sim.biz = new BusinessManager { BeforeDailyRevUpdate = new Listeners() };
            (sim.player = new Player()).Initialize(sim);
            (sim.prestige = new PrestigeManager()).Initialize(sim);
            (sim.randomevents = new RandomEventsManager()).Initialize(sim);
            return ctx;
        }

        [Fact]
        public void MoneyArithmeticAndComparisons()
        {
            Money a = 10;
            Money b = (Money)2.9f;

            // Converting 2.9f gives 2, so the fraction is dropped; the sums below use 2 for b (10
            // + 2 = 12, 10 - 2 = 8).
            Assert.Equal(2, (int)b);
            Assert.Equal(12, (int)(a + b));
            Assert.Equal(8, (int)(a - b));
            Assert.Equal(-10, (int)-a);
            Assert.Equal(Money.ZERO, a - 10);
            // 10 * 1.5f is 15.
            Assert.Equal(15, (int)(Money)(a * 1.5f));
            Assert.True(a > b && b < 3 && a >= 10 && a <= 10 && a == 10 && a != b);
            Assert.False(-a > 0);
        }

        [Fact]
        public void GoalCompletesWhenItsConditionHoldsAndStaysCompleted()
        {
            var ctx = StartSession(false);
            var progress = new List<string>();
            ctx.events.AddListener(GameEventType.GoalProgress, gev => progress.Add(gev.context));

            var goal = ctx.goal.CloneAndRegisterGoal(new GoalHavePrestige { id = "prestige5", goal = 5 });
            // Prestige is 4 of the goal's 5, so the goal is not yet complete.
            ctx.sim.prestige.ApplyPrestigeGrant(4);
            Assert.False(goal.state.completed);

            ctx.sim.prestige.ApplyPrestigeGrant(1);
            Assert.True(goal.state.completed);
            ctx.sim.prestige.ApplyPrestigePenalty(3);
            // A penalty of 3 takes prestige to 2, yet the goal stays complete while its current
            // value follows prestige.
            Assert.True(goal.state.completed);
            Assert.Equal(2, goal.state.current);

            ctx.events.Update();
            // Progress events wait until events.Update and arrive then, one for each of the three
            // prestige changes.
            Assert.Equal(new[] { "prestige5", "prestige5", "prestige5" }, progress);

            ctx.goal.UnregisterClonedGoal("prestige5");
            ctx.sim.prestige.ApplyPrestigeGrant(10);
            // Once unregistered, the cloned goal stops following prestige and keeps its last value
            // of 2.
            Assert.Equal(2, goal.state.current);
        }

        [Fact]
        public void PrestigeSumsItsPartsKeepsItsWatermarkAndPenaltiesDecay()
        {
            var ctx = StartSession(false, settings => settings.prestige.penaltydecay = 0.5f);
            var prestige = ctx.sim.prestige;

            prestige.ApplyPrestigeGrant(5);
            prestige.ApplyPrestigePenalty(2);
            prestige.ApplyPrestigeHotelChange(3);
            // Grants minus penalties plus hotel: 5 - 2 + 3 = 6.
            Assert.Equal(6f, prestige.GetPrestigeCurrent());

            prestige.ApplyPrestigeHotelChange(-4);
            Assert.Equal(2f, prestige.GetPrestigeCurrent());
            // The hotel part falls to -1, giving 5 - 2 - 1 = 2, while the watermark keeps the
            // highest value reached, 6.
            Assert.Equal(6f, prestige.GetPrestigeWatermark());

            prestige.DoDailyUpdate();
            // One day takes 0.5 off the penalty: 5 - 1.5 - 1 = 2.5.
            Assert.Equal(2.5f, prestige.GetPrestigeCurrent());
            for (int i = 0; i < 4; i++)
                prestige.DoDailyUpdate();
            // Four more days take the penalty from 1.5 to 1, 0.5 and 0, and it stays at 0 instead
            // of going below.
            Assert.Equal(0f, prestige.data.frompenalties);
        }

        [Fact]
        public void RandomEventStartsAtItsHourAndEndsAfterItsDuration()
        {
            var def = new RandomEventDefinition { id = "blackout", probability = 0.5f, starttime = 9f, durationhours = 2f };
            System.Action<GlobalSettings> tune = settings =>
            {
                settings.economy.startingHour = 8;
                // The only event defined is the blackout, from 9:00 for two hours, on a day that
                // starts at 8:00.
                settings.randomevents.items = new List<RandomEventDefinition> { def };
                settings.randomevents.baseprobability = new GameStateModifierConfig { value = 2f };
            };
            var step = Engine.frameStep;
            // One sim minute per frame, so RunMinutes(n) advances the clock n minutes.
            Engine.frameStep = GameClock.SIM_SECONDS_PER_CALENDAR_MINUTE;
            try
            {
                var off = StartSession(false, tune);
                RunMinutes(off, 90);
                // With random events off, nothing starts even past 9:00 (8:00 + 90 minutes is
                // 9:30).
                Assert.False(off.sim.randomevents.IsAnyActive);

                var ctx = StartSession(true, tune);
                RunMinutes(ctx, 55);
                // 8:55 is still before the event's start hour.
                Assert.False(ctx.sim.randomevents.IsAnyActive);
                RunMinutes(ctx, 10);
                Assert.Equal(9, ctx.clock.currentHourOfDay);
                // At 9:05, on seed 7, the blackout is running.
                Assert.True(ctx.sim.randomevents.IsActive("blackout"));
                // An id that was never defined is reported as not active.
                Assert.False(ctx.sim.randomevents.IsActive("flood"));

                RunMinutes(ctx, 125);
                // 9:05 + 125 minutes is 11:10, past the two hours, so the blackout has ended.
                Assert.False(ctx.sim.randomevents.IsAnyActive);
            }
            finally
            {
                Engine.frameStep = step;
            }
        }

        static void RunMinutes(SessionContext ctx, int minutes)
        {
            for (int i = 0; i < minutes; i++)
            {
                // The engine frame comes first, then the clock, then the minute update, so the
                // events always see the clock's new time.
                Engine.RunFrame();
                ctx.clock.Update();
                ctx.sim.randomevents.DoMinuteUpdate();
            }
        }
    }
}
