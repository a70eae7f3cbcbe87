/*
 * Exercises single services without the Player: the shipped settings load, keyboard dispatch by
 * priority and preferences that survive a restart. StartSerializer installs a new ServiceContext
 * holding only a serializer as the static Game.serv; services created afterwards pick it up in
 * Initialize. The keyboard test drives KeyboardService.Update from a MonoBehaviour so that each
 * Engine.RunFrame dispatches the keys pressed. The preferences test points GAME_DATA_PATH at a
 * fresh temporary folder, then deletes that folder and clears the variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Input;
using MideTra.Serializer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The services keep static state (Game.serv, the data folder), so these run one at a time.
    [Collection("Game")]
    public class ServicesTests
    {
        /// <summary>
        /// Forwards Unity's per-frame Update to a delegate, so the engine's frames drive a plain
        /// service.
        /// </summary>
        class Driver : MonoBehaviour
        {
            public System.Action update;
            void Update() { update(); }
        }

        /// <summary>
        /// Hands out whatever handler the field holds at each request, so a test can swap the
        /// handler without pushing the owner again.
        /// </summary>
        class KeyOwner : IKeyboardHandler
        {
            public KeyboardHandler handler;
            public KeyboardHandler GetKeyHandler() { return handler; }
        }

        static void StartSerializer(List<string> errors)
        {
            var serializer = new Serializer();
            // Each of the three hooks adds the reported name to the list, so an empty list means
            // the serializer reported nothing.
            serializer.ErrorOnSpuriousData = (name, data) => errors.Add(name);
            serializer.ErrorOnUnexpectedCollections = name => errors.Add(name);
            serializer.ErrorOnUnknownTypes = (name, data) => errors.Add(name);
            // Replaces the whole static service context, dropping any services set by an earlier
            // test.
            global::Game.Game.serv = new ServiceContext { serializer = serializer };
        }

        // A missing required section is reported by the serializer (MideTraTests.BadSettingsDataIsReported).
        [Fact]
        public void ShippedSettingsLoadWithNoErrorReported()
        {
            var errors = new List<string>();
            StartSerializer(errors);
            // Logger errors are collected into the same list, so the settings must also load
            // without any logged error.
            Action<object> onError = message => errors.Add(message.ToString());
            Logger.OnError += onError;
            try
            {
                var globals = new GlobalSettingsService();
                globals.Initialize();
                Assert.Empty(errors);
                Assert.NotEmpty(globals.settings.economy.loans);
                Assert.NotEmpty(globals.layouts.layouts);
            }
            finally
            {
                // Unhooks the handler so later tests' errors do not reach this test's list.
                Logger.OnError -= onError;
            }
        }

        [Fact]
        public void KeyGoesToHighestPriorityFirstAndStopsOrFallsThrough()
        {
            var keyboard = new KeyboardService();
            keyboard.Initialize();
            var driver = new GameObject("keyboard").AddComponent<Driver>();
            // Each Engine.RunFrame now runs keyboard.Update through the Driver.
            driver.update = keyboard.Update;
            var got = new List<string>();

            KeyboardHandler Make(string name, KeyboardHandler.Priority priority, KeyboardHandler.Fallthrough fallthrough)
            {
                // Each handler binds only Escape, recording its own name when the key reaches it.
                var keys = new List<KeyInput> { new KeyInput(KeyCode.Escape, () => got.Add(name)) };
                return new BasicKeyboardHandler(priority, keys, fallthrough);
            }

            var modal = new KeyOwner { handler = Make("modal", KeyboardHandler.Priority.HighestModalDialog, KeyboardHandler.Fallthrough.Never) };
            var menu = new KeyOwner { handler = Make("menu", KeyboardHandler.Priority.Lowest, KeyboardHandler.Fallthrough.Never) };
            keyboard.PushHandler(modal);
            // The modal is pushed before the menu yet is asked first, so order follows priority,
            // not push order.
            keyboard.PushHandler(menu);

            Engine.PressKey(KeyCode.Escape);
            Engine.RunFrame();
            // With Fallthrough.Never the modal keeps the key and the menu never sees it.
            Assert.Equal(new[] { "modal" }, got);

            got.Clear();
            // Only the owner's handler is swapped; the owner is not pushed again, and the next
            // press still uses the new fallthrough.
            modal.handler = Make("modal", KeyboardHandler.Priority.HighestModalDialog, KeyboardHandler.Fallthrough.Continue);
            Engine.PressKey(KeyCode.Escape);
            Engine.RunFrame();
            Assert.Equal(new[] { "modal", "menu" }, got);

            // Destroying the driver stops it from calling keyboard.Update in later tests' frames.
            UnityEngine.Object.DestroyImmediate(driver.gameObject);
        }

        [Fact]
        public void PreferencesSurviveARestart()
        {
            // A unique temporary folder, with GAME_DATA_PATH pointing at it, keeps the saved
            // preferences apart from other runs.
            var dir = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
            try
            {
                StartSerializer(new List<string>());
                var first = new PlayerPreferences();
                first.Initialize();
                first.prefs.game.music = 0.25f;
                first.prefs.game.timeformat = GamePreferences.TimeFormat._24_HOUR;
                first.SavePrefs();
                // The first instance is released before the second reads the same folder, acting
                // as a restart.
                first.Release();

                var second = new PlayerPreferences();
                second.Initialize();
                Assert.Equal(0.25f, second.prefs.game.music);
                Assert.Equal(GamePreferences.TimeFormat._24_HOUR, second.prefs.game.timeformat);
                // Two starts on this folder give a session count of 2.
                Assert.Equal(2, second.prefs.stats.session);
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
                Directory.Delete(dir, true);
            }
        }
    }
}
