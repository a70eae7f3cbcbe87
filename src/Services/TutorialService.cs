/*
 * Loads tutorial definitions and runs one tutorial at a time as a scripted game. StartTutorial
 * records the definition and loads its save file. OnFileLoaded checks the file's tutorial flag and
 * pushes a load-game screen. Update then waits until the game context is initialized before
 * queuing a GameScript built from the definition's actions. While the tutorial runs, scripts call
 * ShowInfo, ShowArrowOnUI/ShowArrowInWorld and ShowHighlight, which keep the live UI pieces in
 * ctx. StopTutorial tears those down, records a successful completion, stops the scripts and quits
 * the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.AI;
using Game.Services.Platform;
using Game.Session.Board;
using Game.UI.Session.Tutorial;
using Game.Util;
using MideTra.AI;
using MideTra.Services;
using UnityEngine;

namespace Game.Services
{
    public class TutorialSettings
    {
        public List<TutorialDefinition> tutorials;

        public TutorialSettings()
        {
        }

        /// <summary>
        /// Returns the first definition whose id matches, or null; this needs tutorials to be
        /// loaded, and before OnLoaded runs _settings itself is null.
        /// </summary>
        public TutorialDefinition Find(string id)
        {
            return tutorials.FirstOrDefault(def => def.id == id);
        }
    }

    public class TutorialDefinition
    {
        public string id;
        public string locname;
        public string locdesc;
        public string filename;
        public List<GameAction> actions;
        public PackID packreq;

        public TutorialDefinition()
        {
        }

        public bool PassesPackRequirement()
        {
            // PackID.None means the tutorial needs no pack; any other value asks the platform
            // handler whether that pack is installed.
            return packreq == PackID.None || Game.serv.platform.handler.IsPackInstalled(packreq);
        }
    }

    public class TutorialService : AbstractSender, IAsyncService, IUpdateService
    {
        private TutorialSettings _settings;
        private GameScriptQueue _queue;
        private TutorialDefinition _current;
        /// <summary>
        /// Set once a tutorial file is accepted and cleared by OnGameStarted; while it is true,
        /// Update polls for the game context to finish initializing.
        /// </summary>
        private bool _notifyOnGameStarted;

        public TutorialContext ctx { get; private set; }

        public TutorialSettings settings
        {
            get { return _settings; }
        }

        public void Initialize()
        {
            // These namespaces are registered before the definitions load, so the deserializer can
            // resolve the tutorial action types named in the data.
            Game.serv.serializer.AddImplicitNamespace("Game.Services.Tutorial", true);
            Game.serv.serializer.AddImplicitNamespace("Game.AI.Actions.Tutorial", true);
            ctx = new TutorialContext();
            _queue = new GameScriptQueue();
            _queue.Initialize(null);
            _queue.OnScriptStopped.Add(OnScriptFinished);
            // Loading finishes asynchronously; OnLoaded deserializes the data and then signals
            // through the inherited Send that the service is ready.
            SteamingAssetsUtil.LoadAndParseSION("Tutorial/TutorialDefinitions", OnLoaded);
        }

        public void Release()
        {
            _settings = null;
            _notifyOnGameStarted = false;
            _current = null;
            _queue.OnScriptStopped.Remove(OnScriptFinished);
            _queue.Release();
            _queue = null;
        }

        private void OnLoaded(Hashtable data)
        {
            _settings = Game.serv.serializer.Deserialize<TutorialSettings>(data);
            Done();
        }

        private void Done()
        {
            Send();
        }

        public void Update()
        {
            // The script is queued only after the load-game screen has produced an initialized
            // context, because its actions work on the running game.
            if (_notifyOnGameStarted && Game.ctx != null && Game.ctx.Initialized)
            {
                OnGameStarted();
            }

            _queue.OnUpdate();
        }

        private void OnScriptFinished(GameScript script, bool success, object context)
        {
            if (!success)
            {
            }
        }

        public bool IsAnyRunning
        {
            get { return _current != null; }
        }

        public bool IsRunning(string id)
        {
            return _current != null && _current.id == id;
        }

        public string CurrentRunningId
        {
            get { return _current == null ? null : _current.id; }
        }

        public void StartTutorial(string id)
        {
            // An unknown id only logs a warning and leaves the running state unchanged.
            TutorialDefinition def = _settings.Find(id);
            if (def != null)
            {
                StartTutorial(def);
            }
            else
            {
                Logger.Warning("Invalid tutorial id: " + id);
            }
        }

        private void StartTutorial(TutorialDefinition def)
        {
            if (IsAnyRunning)
            {
                Logger.Warning("Tried to start an already running tutorial");
                return;
            }

            // _current is set before the file finishes loading, so IsAnyRunning is already true
            // during the load and a second StartTutorial call is refused.
            _current = def;
            SteamingAssetsUtil.LoadAndParseSION(def.filename, OnFileLoaded);
        }

        /// <summary>
        /// Refuses to run when no tutorial is active or the game context is not initialized.
        /// Otherwise each UI piece is hidden only if it is showing, because the Hide methods assume
        /// their object exists.
        /// </summary>
        public void StopTutorial(bool success)
        {
            if (!IsAnyRunning)
            {
                Logger.Error("Tried to stop a tutorial that is not running!");
                return;
            }

            if (Game.ctx == null || !Game.ctx.Initialized)
            {
                Logger.Error("Tutorial cannot be stopped when the game is not running");
                return;
            }

            if (IsShowingInfo)
            {
                HideInfo();
            }

            if (IsShowingArrow)
            {
                HideArrow();
            }

            if (IsShowingHighlight)
            {
                HideHighlight();
            }

            // Must happen prior to QuitGame()!
            SaveTutorialCompletion(_current.id, success);

            // Pending scripts are stopped with the same success flag, and _current is cleared
            // before QuitGame so the service reports no running tutorial afterwards.
            if (!_queue.IsEmpty)
            {
                _queue.StopAllScripts(success, null);
            }

            _current = null;
            Game.ctx.QuitGame();
        }

        private void SaveTutorialCompletion(string id, bool success)
        {
            // Failed or aborted runs leave no trace; only a success increments the counter for
            // this id and saves player progress.
            if (!success)
            {
                return;
            }

            var progress = Game.serv.saveload.player.progress.tutorials;
            progress.Increment(id, 1);
            Game.serv.saveload.player.SaveProgress();
        }

        /// <summary>
        /// Compares the number of entries in the player's tutorial progress with the number of
        /// definitions whose pack requirement passes. For example, 3 recorded ids against 4
        /// eligible tutorials gives false.
        /// </summary>
        public bool AreAllAvailableTutorialsCompleted()
        {
            int numCompleted = Game.serv.saveload.player.progress.tutorials.Count;
            int numAvailable =  _settings.tutorials.Where(def => def.PassesPackRequirement()).Count();
            return numCompleted >= numAvailable;
        }

        private void OnFileLoaded(Hashtable data)
        {
            Hashtable scenario = data["scenario"] as Hashtable;
            // The save must carry scenario.tutorial set to true; otherwise nothing is loaded,
            // _notifyOnGameStarted stays false and the tutorial stops running.
            if (scenario == null || !scenario.ContainsKey("tutorial") || !(bool) scenario["tutorial"])
            {
                Logger.Warning(
                    "You don't have a 'tutorial' entry in this save file. You probably forgot to manually fix it up after saving out. Again. Sigh.");
                _current = null;
                return;
            }

            _notifyOnGameStarted = true;
            Game.serv.screens.Push(new global::Game.Screens.GSLoadGame(data));
        }

        private void OnGameStarted()
        {
            _notifyOnGameStarted = false;
            // The script runs on the list returned by CloneActions, not on _current.actions
            // itself, so the definition can be started again later.
            List<MideTra.AI.Action> clones = GameActionUtil.CloneActions(_current.actions);
            GameScript script = new GameScript(clones);
            _queue.Add(script);
        }

        public bool IsShowingInfo
        {
            get { return ctx.dialog != null; }
        }

        public void ShowInfo(TutorialInfoDialog.Type type, string lockey, bool blocking, int character)
        {
            // Replaces whatever ctx.dialog referenced, and the dialog is initialized before it is
            // handed to the dialog service.
            ctx.dialog = new TutorialInfoDialog(type, lockey, blocking, character);
            ctx.dialog.Initialize();
            Game.serv.dialogs.ShowDialog(ctx.dialog);
        }

        /// <summary>
        /// Expects a dialog to be showing; callers check IsShowingInfo first, as StopTutorial does.
        /// </summary>
        public void HideInfo()
        {
            Game.serv.dialogs.HideDialog(ctx.dialog);
            ctx.dialog.Release();
            ctx.dialog = null;
        }

        public bool IsShowingArrow
        {
            get { return ctx.arrow != null; }
        }

        /// <summary>
        /// With no parent given, the arrow attaches to the canvas; true marks it as a UI arrow
        /// placed by offset.
        /// </summary>
        public void ShowArrowOnUI(TutorialArrow.Type type, Vector2 offset, GameObject parent = null)
        {
            if (parent == null)
            {
                parent = UIUtil.FindCanvas();
            }
            ctx.arrow = new TutorialArrow(type, offset);
            ctx.arrow.Initialize(parent, true, null);
        }

        public void ShowArrowInWorld(TutorialArrow.Type type, Func<WorldPos> posGenFn)
        {
            ctx.arrow = new TutorialArrow(type, new Vector2(0, 0));
            // A world arrow gets a zero offset and the false flag, and it is positioned by calling
            // posGenFn instead.
            ctx.arrow.Initialize(UIUtil.FindCanvas(), false, posGenFn);
        }

        public void HideArrow()
        {
            ctx.arrow.Release();
            ctx.arrow = null;
        }

        public bool IsShowingHighlight
        {
            get { return ctx.highlight != null; }
        }

        public void ShowHighlight(GridPos pos, GridPos size)
        {
            ctx.highlight = new TutorialHighlight(pos, size);
            ctx.highlight.Initialize();
        }

        public void HideHighlight()
        {
            ctx.highlight.Release();
            ctx.highlight = null;
        }

        /// <summary>
        /// Holds the tutorial's live UI pieces; a null field means that piece is not showing, which
        /// is what the IsShowing properties test.
        /// </summary>
        public class TutorialContext
        {
            public TutorialInfoDialog dialog;
            public TutorialArrow arrow;
            public TutorialHighlight highlight;
        }
    }
}
