/*
 * Exercises the game's serializer and the SION text format, the GameScriptQueue that runs tutorial
 * actions, the screen stack and the Xorshift generator directly, without starting the game.
 * MakeSerializer sends three kinds of serializer complaint into a list, which the tests then
 * require to be empty or to hold given messages. The queue tests call Initialize(null), add
 * scripts, drive the queue with OnUpdate and watch OnScriptStopped. The Screen class records each
 * stack callback so that the order of calls can be compared.
 */
using System.Collections;
using System.Collections.Generic;
using Game.AI;
using Game.AI.Actions.Tutorial;
using Game.Screens;
using Game.Services;
using Game.Services.Screens;
using Game.Services.Settings;
using MideTra.Math;
using MideTra.Serializer;
using Xunit;
using Action = MideTra.AI.Action;
using Sion = MideTra.SION.SION;

namespace Game.Tests
{
    // The studio library under the game's own settings data, tutorial scripts and screen stack.
    public class MideTraTests
    {
        /// <summary>
        /// Each hook appends the qualified member name, and the unknown-type hook also appends the
        /// data, so that a bad type name shows in the message.
        /// </summary>
        static Serializer MakeSerializer(List<string> errors)
        {
            var serializer = new Serializer();
            serializer.ErrorOnSpuriousData = (name, data) => errors.Add(name);
            serializer.ErrorOnUnexpectedCollections = name => errors.Add(name);
            serializer.ErrorOnUnknownTypes = (name, data) => errors.Add(name + " " + data);
            return serializer;
        }

        [Fact]
        public void SettingsWrittenAsSionReadBackEqual()
        {
            var errors = new List<string>();
            var serializer = MakeSerializer(errors);
            var settings = new GlobalSettings();
            // A value other than the default is set so that the round trip proves the field is
            // actually written and read back.
            settings.cheats.forcehappy = true;

            // The settings are printed as SION text and parsed back, so the serializer and the
            // text format are both exercised.
            string text = Sion.Print(serializer.Serialize(settings));
            var back = serializer.Deserialize(Sion.Parse(text)) as GlobalSettings;

            Assert.Empty(errors);
            Assert.True(back.cheats.forcehappy);
            // Printing the object that was read back must give identical text.
            Assert.Equal(text, Sion.Print(serializer.Serialize(back)));
        }

        [Fact]
        public void InfinitiesAndNaNReadBackAsPrinted()
        {
            var numbers = new ArrayList { double.NegativeInfinity, double.PositiveInfinity, double.NaN, -double.NaN, -2.5 };
            // Double.Equals treats NaN as equal to NaN, so the NaN entries compare equal after the
            // round trip where == would not.
            Assert.Equal(numbers, (ArrayList)Sion.Parse(Sion.Print(numbers)));
        }

        [Fact]
        public void BadSettingsDataIsReported()
        {
            var errors = new List<string>();
            var serializer = MakeSerializer(errors);
            var tree = (Hashtable)serializer.Serialize(new GlobalSettings(), false, false);
            tree.Remove("cheats");
            // Three faults are planted: the required "cheats" is removed, a spurious "cheat" is
            // added, and musiczoomvolume is given an unknown _type.
            tree["cheat"] = new Hashtable();
            ((Hashtable)tree["audio"])["musiczoomvolume"] = new Hashtable { { "_type", "NoSuchMapper" } };

            var settings = serializer.Deserialize<GlobalSettings>(tree);

            Assert.Contains("GlobalSettings.cheats: required exactly once, but missing", errors);
            Assert.Contains("GlobalSettings.cheat", errors);
            // The unknown-type message is the member name, a space and the _type value, as
            // MakeSerializer joins them.
            Assert.Contains("AudioSettings.musiczoomvolume NoSuchMapper", errors);
            // Deserializing still returns an object, with its other members filled in, despite the
            // errors.
            Assert.NotNull(settings.economy);
        }

        [Fact]
        public void TutorialActionsFromDataRunToTheirEnd()
        {
            var serializer = MakeSerializer(new List<string>());
            // The implicit namespace lets _type name the action class without its namespace.
            serializer.AddImplicitNamespace("Game.AI.Actions.Tutorial", true);
            // The second action leaves count unset.
            var data = Sion.Parse("{ tutorials: [ { id: \"t\" actions: [ { _type: \"TutSkipFrames\" count: 1 } { _type: \"TutSkipFrames\" } ] } ] }");
            var tutorial = serializer.Deserialize<TutorialSettings>(data).Find("t");
            var queue = new GameScriptQueue();
            queue.Initialize(null);
            var stops = new List<bool>();
            // Records each stopped script's success flag.
            queue.OnScriptStopped.Add((script, success, context) => stops.Add(success));

            queue.Add(new GameScript(GameActionUtil.CloneActions(tutorial.actions)));
            // Start, two updates for count 1, start of the second, its one update.
            for (int i = 0; i < 4; i++) {
                queue.OnUpdate();
            }
            // Four updates pass with no script stopped, and the fifth finishes the script with
            // success.
            Assert.Empty(stops);
            queue.OnUpdate();

            Assert.Equal(new[] { true }, stops);
            // The queue empties once its only script is done.
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void FailingActionStopsItsNamedScriptAndTheRest()
        {
            var queue = new GameScriptQueue();
            queue.Initialize(null);
            object failure = null;
            // failure holds the context of a failed stop and is cleared by a successful one.
            queue.OnScriptStopped.Add((script, success, context) => failure = success ? null : context);
            var waiting = new TutSkipFrames { count = 10 };
            var after = new TutSkipFrames();
            queue.Add(new GameScript("named", "task", new List<Action> { waiting, after }));
            // A second, unnamed script waits behind the first, and the failure must remove it as
            // well.
            queue.Add(new GameScript(new List<Action> { new TutSkipFrames() }));

            // One update starts the first script, so the waiting action is running when it is
            // stopped.
            queue.OnUpdate();
            waiting.Stop(false);

            Assert.Same(waiting, failure);
            Assert.True(queue.IsEmpty);
            // The action queued after the failed one never starts.
            Assert.False(after.IsActive);
        }

        [Fact]
        public void AnInterruptingScriptKeepsTheNameAndTaskOfTheScriptItInterrupts()
        {
            var queue = new GameScriptQueue();
            queue.Initialize(null);
            queue.Add(new GameScript("named", "task", new List<Action> { new TutSkipFrames { count = 10 } }));
            // The head script is started before it is interrupted.
            queue.OnUpdate();

            ((GameScript)queue.Head).InterruptWithActions(new List<Action> { new TutSkipFrames() });

            // The head is now the interrupting script, and it must carry the name and task of the
            // script it displaced.
            var head = (GameScript)queue.Head;
            Assert.Equal(("named", "task"), (head.Name, head.task));
        }

        /// <summary>
        /// Records each stack callback under its name. On push and activate the base call comes
        /// before the record, and on deactivate and pop it comes after.
        /// </summary>
        class Screen : GSBase
        {
            public string name;
            public List<string> calls;
            public override void OnPushed(object stack) { base.OnPushed(stack); calls.Add(name + " pushed"); }
            public override void OnActivated() { base.OnActivated(); calls.Add(name + " activated"); }
            public override void OnDeactivated() { calls.Add(name + " deactivated"); base.OnDeactivated(); }
            public override void OnPopped() { calls.Add(name + " popped"); base.OnPopped(); }
        }

        [Fact]
        public void ScreenStackCallsScreensInOrder()
        {
            var calls = new List<string>();
            var screens = new GameScreenService();
            var menu = new Screen { name = "menu", calls = calls };
            var game = new Screen { name = "game", calls = calls };

            screens.Push(menu);
            screens.Push(game);
            // Pushing a screen sets its service to the stack, and popping sets it back to null.
            Assert.Same(screens, game.service);
            screens.Pop();

            // Pushing game deactivates menu before game is pushed. Popping deactivates game, then
            // pops it, then activates menu again.
            Assert.Equal(new[] {
                "menu pushed", "menu activated",
                "menu deactivated", "game pushed", "game activated",
                "game deactivated", "game popped", "menu activated",
            }, calls);
            Assert.Same(menu, screens.Peek());
            Assert.Null(game.service);
        }

        [Fact]
        public void SameSeedGivesSameStreamAcrossASave()
        {
            var serializer = MakeSerializer(new List<string>());
            var a = new Xorshift();
            var b = new Xorshift();
            a.Init(1234);
            b.Init(1234);
            for (int i = 0; i < 5; i++) {
                Assert.Equal(a.Generate(), b.Generate());
            }

            // a has drawn five values, as b has, when it is saved inside a dictionary. The loaded
            // copy must go on giving the same values as b.
            var saved = Sion.Print(serializer.Serialize(new Dictionary<string, Xorshift> { { "sim", a } }));
            var loaded = serializer.Deserialize<Dictionary<string, Xorshift>>(Sion.Parse(saved))["sim"];

            for (int i = 0; i < 5; i++) {
                Assert.Equal(b.Generate(), loaded.Generate());
            }
        }
    }
}
