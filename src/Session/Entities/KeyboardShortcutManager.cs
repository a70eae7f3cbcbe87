using System.Collections.Generic;
using System.Linq;
using Game.Services;
using Game.Services.Input;
using Game.Session.Board;
using Game.Session.Entities.Data;
using Game.Session.Input;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.UI.Session.Ada;
using Game.UI.Session.HUD;
using Game.Util;
using UnityEngine;

namespace Game.Session.Entities
{
    /// <summary>
    /// Keyboard shortcut handler for a play session. It is registered at the lowest shortcut
    /// priority and always falls through, so handlers above it still see every key.
    /// </summary>
    public class KeyboardShortcutManager : BaseManager, IKeyboardHandler
    {
        private bool _cheatsEnabled;

        private BasicKeyboardHandler _keyhandler;

        private List<KeyInput> _inhibitable;
        private List<KeyInput> _cheats;

        /// <summary>
        /// Method groups such as Game.ctx.clock.SetSpeedNormal capture their target objects here,
        /// at construction. Game.ctx and Game.serv must already be populated when this manager is
        /// created.
        /// </summary>
        public KeyboardShortcutManager()
        {
            // These bindings are always installed. The cheat list below is only added when cheats
            // are enabled.
            _inhibitable = new List<KeyInput>()
            {
                new KeyInput(KeyCode.Escape, Game.ctx.hud.OnEscape, KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.SpeedPauseToggle,                Game.ctx.clock.ToggleSpeedPaused,    KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.SpeedStandard,           Game.ctx.clock.SetSpeedNormal,  KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.SpeedFast, Game.ctx.clock.SetSpeedFast,  KeyInput.PressType.Pressed),

                new KeyInput(KeyAction.ToggleUI, () => {
                    // Toggling Canvas.enabled hides the UI without deactivating its GameObjects.
                    var canvas = UIUtil.FindCanvas().GetComponent<Canvas>();
                    canvas.enabled = !canvas.enabled;
                }, KeyInput.PressType.Pressed), //show/hide UI
                new KeyInput(KeyAction.ShowGround,Game.serv.camera.CycleCamera,  KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.CycleCamera,Game.serv.camera.CycleCamera,  KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.Save, () => { Game.ctx.AutosaveGameAndMaybeQuit(false); }, KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.Deleter,ChooseDeleter, KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.NewFloor, () => {
                    Game.serv.input.Push(new AddFloorInputMode(BuildMode.Default));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.Elevator, () => {
                    Game.serv.input.Push(new BuyElevatorInputMode("path-elevator", null));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyAction.ToggleNotifReport, () => {
                    if (!AdaReport.IsShowing) {
                        AdaReport.Show();
                    } else {
                        // The report panel toggles on its own IsShowing state, so a repeat press
                        // closes what the first press opened.
                        AdaReport.UnsafeHide();
                    }
                }, KeyInput.PressType.Pressed),
            };

            // Shortcuts that read shift check it at the moment of the key press, not when these
            // lambdas are built.
            _cheats = new List<KeyInput>()
            {
                new KeyInput(KeyCode.Alpha3, Game.ctx.clock.SetSpeedDebug, KeyInput.PressType.Pressed),

                //manage rain on an in-building level
                new KeyInput(KeyCode.LeftBracket, delegate
                {
                    Game.ctx.backdrop.rain.debugRainGoal = 0f;
                    Game.ctx.hud.tickers.Add(new TickerEntryText("DBG set rain to 0", 3f));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.RightBracket, delegate
                {
                    Game.ctx.backdrop.rain.debugRainGoal = 1f;
                    Game.ctx.hud.tickers.Add(new TickerEntryText("DBG set rain to 1", 3f));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.F8, delegate
                {
                    Game.ctx.hud.tickers.Add(new TickerEntryText("Test yo", 3f));
                    Game.ctx.hud.tickers.Add(new TickerEntryText(TickerEntryText.ICON_BULLDOZER, "Test callback", () => {
                        Debug.Log("YO");
                    }, 3f));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.F9, DebugToggleCameraBits, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.F10, DebugEnableScreenshotMode, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.F11, () => {
                    var canvas = UIUtil.FindCanvas();
                    // Logs every UI transform under the canvas whose local or world z is nonzero.
                    UIUtil.WalkChildren(canvas, tr => {
                        var localpos = tr.localPosition;
                        if (localpos.z != 0f) {
                            Logger.Warning("Found localpos z = " + tr.localPosition.z + " object " + tr.gameObject);
                        }
                        var rt = tr.GetComponent<RectTransform>();
                        if (rt != null) {
                            var rpos = rt.position;
                            if (rpos.z != 0f) {
                                Logger.Warning("Found rpos z = " + rt.position.z + " object " + tr.gameObject);
                            }
                        }
                    }, true);
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.F12, () => {
                    // F12 only acts with shift held, so a bare F12 does nothing.
                    if (shift) {
                        MakeFloorForBenchmarking();
                    }
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.C, () => {
                    Game.ctx.board.grid.DebugUpdateAllEndcaps();
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.F, () => {
                    // Shift flips the economy target from 1 to -1.
                    Game.ctx.sim.economy.DebugSetEconomyTarget(shift ? -1.0f : 1.0f);
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.G, () => {
                    Game.ctx.board.debug.shownav = !Game.ctx.board.debug.shownav;
                }, KeyInput.PressType.Pressed),

                new KeyInput(KeyCode.H, () => {
                    Game.serv.input.Replace(new BuyEntityInputMode ("eventspace-2-test", null));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.I, () => {
                    // Each press moves grime by 0.1 on units that have grime enabled. Shift
                    // subtracts instead.
                    var grimeAmt = shift ? -.1f : .1f;
                    foreach (var entity in Game.ctx.entityman.GetAllEntities())
                    {
                        if (entity.components.unit != null && entity.components.unit.config.grimeenabled) {
                            entity.components.unit.SetGrime(entity.data.unit.grime + grimeAmt);
                        }
                    }
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.J, () => {
                    Game.serv.input.Replace(new BuyEntityInputMode ("eventspace-test", null));
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.K, () => {
                    // Marks every entity with an eventspace config as dirty.
                    var events = Game.ctx.entityman.GetAllEntities().Where(e => e.config.eventspace != null);
                    foreach (var entity in events)
                    {
                        Game.ctx.sim.eventspaces.MakeEventSpaceDirty(entity);
                    }
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.L, () => {
                    Game.serv.camera.isShaking = !Game.serv.camera.isShaking;
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.M, () => {
                    // Shift removes 1000 instead of adding it, and records a different reason for
                    // the change.
                    Game.ctx.sim.player.DoAdd(shift ? -1000 : 1000, shift ? Reason.DebugLaundering : Reason.DebugManualAdd);
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.P, () => {
                    Game.ctx.sim.prestige.ApplyPrestigeGrant(shift ? -1 : 1);
                }, KeyInput.PressType.Pressed),
                new KeyInput(KeyCode.O, () => {
                    Game.ctx.sim.player.IncrementTokens(TokenType.Buzz, 50);
                    Game.ctx.sim.player.IncrementTokens(TokenType.Favors, 50);
                }, KeyInput.PressType.Pressed),
            };
        }

        //Special delete mode for pipes/wires
        public static void ChooseDeleter()
        {
            // RangeType.TOTAL stands for "no overlay override". With a pipe or wire overlay
            // active, the pipe deleter for that type is pushed. Otherwise the normal entity
            // deleter is pushed.
            var type = Game.ctx.sim.infra.display.overridetype;
            if (type != RangeType.TOTAL)
            {
                Game.serv.input.Push(new DeletePipeInputMode(type));
            }
            else
            {
                Game.serv.input.Push(new DeleteEntityMode());
            }
        }

        /// <summary>
        /// Either shift key counts. The value is read live from Unity input on every access.
        /// </summary>
        public static bool shift
        {
            get
            {
                return UnityEngine.Input.GetKey(KeyCode.LeftShift) || UnityEngine.Input.GetKey(KeyCode.RightShift);
            }
        }

        public KeyboardHandler GetKeyHandler()
        {
            return _keyhandler;
        }

        /// <summary>
        /// An empty list means this manager waits on no other managers during initialization.
        /// </summary>
        public override List<System.Type> GetManagerDependencies()
        {
            return new List<System.Type>();
        }

        public override void Initialize(SessionContext ctx)
        {
            base.Initialize(ctx);

            // The cheat setting is read once. Changing it mid-session has no effect until the next
            // Initialize.
            _cheatsEnabled = Game.settings.cheatsEnabled;

            // Copied into a new list so the handler gets its own list. Inhibitable keys come
            // first, then cheats.
            var keyboardInput = new List<KeyInput>();
            foreach (KeyInput input in _inhibitable)
            {
                keyboardInput.Add(input);
            }

            if(_cheatsEnabled) {
                foreach (KeyInput input in _cheats)
                {
                    keyboardInput.Add(input);
                }
            }
            _keyhandler = new BasicKeyboardHandler(KeyboardHandler.Priority.LowKeyboardShortcuts, keyboardInput, KeyboardHandler.Fallthrough.Always);

            // The manager registers itself and exposes the handler through GetKeyHandler.
            Game.serv.keyboard.PushHandler(this);
        }

        public override void Release()
        {
            // Unregisters before resetting, so no key reaches a handler that has been cleared.
            Game.serv.keyboard.RemoveHandler(this);
            _keyhandler.Reset();
            _keyhandler = null;

            base.Release();
        }

        private static void CheatBreakElevator(bool justone)
        {
            // With justone set, only the first matching elevator is broken.
            var entities = Game.ctx.entityman.GetAllEntities().Where(e => e.components.path != null && e.config.path.isElevatorAny);
            foreach (var entity in entities)
            {
                entity.components.placement.DebugBreak();
                if (justone)
                {
                    return;
                }
            }
        }

        private static void CheatBreakMeters()
        {
            var entities = Game.ctx.entityman.GetAllEntities().Where(e => e.components.closet != null && e.config.closet.IsMeter());
            foreach (var entity in entities)
            {
                entity.components.placement.DebugBreak();
            }
        }

        /// <summary>
        /// Static and post-incremented, so the value persists across sessions. Successive calls
        /// build floors -2, -1, 0, 1 and so on.
        /// </summary>
        public static int floor = -2;
        public static void MakeFloorForBenchmarking()
        {
            var floornum = floor++;
            // This loop covers 80 cells, x = -40..39. A floor and power pipe are added only where
            // they are missing, so repeated runs over the same cells add nothing twice.
            for (int x = -40; x < 40; x++)
            {
                var cellpos = new GridPos(x, floornum);
                var cell = Game.ctx.board.grid.FindGridCell(cellpos);
                if (!cell.hasFloor)
                {
                    Game.ctx.board.grid.AddFloor(cellpos, true, FloorType.Default);
                }
                if (!Game.ctx.sim.infra.DoesHaveActivePipe(RangeType.UtilPower, cellpos))
                {
                    Game.ctx.sim.infra.DoPlacePipe(RangeType.UtilPower, cellpos);
                }
            }

            // Only the first floor built gets maintenance at x = -20 and meters at x = -10, -6,
            // -2, 2, 6 (five meters).
            if (floornum == -2)
            {
                InsertIntoBuilding("support-maintenance", new GridPos(-20, floornum));

                for (int meteridx = -10; meteridx < 10; meteridx += 4)
                {
                    InsertIntoBuilding("closet-powermeter-l3", new GridPos(meteridx, floornum));
                }
            }

            // Every floor gets an elevator plus an electrical closet at each end.
            InsertIntoBuilding("path-elevator", new GridPos(-40, floornum));
            InsertIntoBuilding("closet-electrical", new GridPos(-37, floornum));

            InsertIntoBuilding("closet-electrical", new GridPos(36, floornum));
            InsertIntoBuilding("path-elevator", new GridPos(37, floornum));

            // Floor 1 gets restaurants and higher floors get offices. Both go at x = -30, -26,
            // ..., 30, which is 16 units per floor. Floors at or below 0 get none.
            if (floornum > 0)
            {
                var extra = floornum == 1 ? "restaurant-level-one-c" : "office-level-one-b";
                for (int caridx = -30; caridx < 33; caridx += 4)
                {
                    var placin = InsertIntoBuilding(extra, new GridPos(caridx, floornum));
                    var recipe = UnitInstanceData.MakeDebug("TEST", extra);
                    // Each placed unit is filled from a debug recipe so it starts out occupied.
                    placin.components.unit.PopulateFromRecipe(recipe);
                }
            }
        }

        private static Entity InsertIntoBuilding(string template, GridPos pos)
        {
            var entity = Game.ctx.board.CreateEntity(template, pos, true);
            // Building starts immediately. The created-by-player event is then sent so listeners
            // treat the entity like a normal placement.
            entity.components.placement.StartBuilding(true);
            Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, entity.id, pos);
            return entity;
        }

        public static void ToggleUnits()
        {
            var infra = Game.ctx.sim.infra;
            // testObject serves only as the identity key for this overlay request, so show and
            // hide pair up.
            if (infra.display.ShowingOverlay(testObject))
            {
                infra.display.HideOverlay(testObject);
            }
            else
            {
                infra.display.ShowOverlay(testObject);
            }
        }
        private static object testObject = new object();

        private static void DebugEnableScreenshotMode()
        {
            Game.ctx.hud.tickers.Add(new TickerEntryText("DEBUG: placement requirements disabled, happiness updated.", 5f));

            // These cheat flags are set but never cleared here. They remain on for the rest of the
            // session.
            Game.serv.globals.settings.cheats.forcehappy = true;
            Game.serv.globals.settings.cheats.forceinstantbuild = true;
            Game.serv.globals.settings.cheats.forceinstantdestroy = true;
            Game.serv.globals.settings.cheats.ignoreallrequirements = true;
            Game.serv.globals.settings.cheats.ignoremodifiers = true;

            // Prestige is raised to at least 10. For example, 7 leads to a grant of 3. At 10 or
            // more nothing changes.
            var prestige = Game.ctx.sim.prestige.GetPrestigeCurrent();
            if (prestige < 10)
            {
                Game.ctx.sim.prestige.ApplyPrestigeGrant(10 - prestige);
            }

            // Every unit's satisfaction and every peep's happiness are forced to 1, both goal and
            // current value, so they do not drift back.
            foreach (var unit in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values)
            {
                //removes happy/sad/grim reasons/status
                unit.data.unit.ClearSatReasons();
                unit.data.unit.satvalue.SetGoalAndCurrent(1f);

                if (unit.components.notif != null)
                {
                    unit.components.notif.RemoveAll();
                }
            }
            foreach (var peep in Game.ctx.entityman.GetCachedPeepEntitiesUnsafe())
            {
                peep.data.peep.happiness.SetGoalAndCurrent(1f);
            }
        }

        private static DebugCameraHandler _extras;

        public static void DebugToggleCameraBits()
        {
            // A null _extras means the trailer camera keys are off. Turning them on also turns on
            // screenshot mode.
            if (_extras == null)
            {
                DebugEnableScreenshotMode();
                // Both branches defer their handler change to the next frame. _extras keeps its
                // old value until that frame runs.
                TimerUtil.RunNextFrame(delegate
                {
                    Game.ctx.hud.tickers.Add(new TickerEntryText("TRAILER CHEATS ON", 2));
                    _extras = new DebugCameraHandler();
                    Game.serv.keyboard.PushHandler(_extras);
                });
            }
            else
            {
                TimerUtil.RunNextFrame(delegate
                {
                    Game.serv.keyboard.RemoveHandler(_extras);
                    _extras.Reset();
                    _extras = null;
                    Game.ctx.hud.tickers.Add(new TickerEntryText("TRAILER CHEATS OFF", 2));
                });
            }
        }
    }
}
