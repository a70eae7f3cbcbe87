using Game.Services;
using Game.Services.Screens;
using Game.Services.Input;
using Game.Services.Platform;
using Game.Services.Filesystem;
using Game.Session;
using Game.UI;
using Game.UI.MainMenu;
using System.Collections.Generic;

namespace Game.Screens
{
    public class GSMainMenu : GSBase, IKeyboardHandler
    {
        BasicKeyboardHandler _keyhandler;
        public MainMenuDialog dialog;
        public ShowFloorMainMenuDialog showmenu;

        //--------------------------------------------------------------
        public KeyboardHandler GetKeyHandler()
        {
            return _keyhandler;
        }

        //--------------------------------------------------------------
        public override void OnActivated()
        {
            base.OnActivated();

            // A new dialog is created on every activation, and OnDeactivated hides it and drops
            // the reference, so the two calls must stay paired.
            dialog = new MainMenuDialog();
            dialog.Show();

            // When the expiration has passed, isShowFloorMainMenuEnabled is false and the
            // show-floor menu is skipped.
            if (Game.settings.isShowFloorMainMenuEnabled )
            {
                showmenu = new ShowFloorMainMenuDialog();
                showmenu.Show();
            }

            // Passing true makes the reclaim wait for pending finalizers after the collection, one
            // frame later.
            Game.instance.ReclaimMemoryAsync(true);

            List<KeyInput> keyInputs = new List<KeyInput>()
            {
                new KeyInput(UnityEngine.KeyCode.Escape,    DoRemoveTopPopup,   KeyInput.PressType.Pressed),
                new KeyInput(UnityEngine.KeyCode.Q,         DoQuitShowFloorMode, KeyInput.PressType.Pressed),
            };

            // Lowest priority with Fallthrough.Never lets higher handlers go first, and keys
            // reaching this handler stop here.
            _keyhandler = new BasicKeyboardHandler(KeyboardHandler.Priority.Lowest, keyInputs, KeyboardHandler.Fallthrough.Never);
            Game.serv.keyboard.PushHandler(this);
            Game.serv.input.Replace(new GSMainMenuInputMode(DoRemoveTopPopup));
        }

        //--------------------------------------------------------------
        public override void OnDeactivated()
        {
            // Replace may have stacked more than one main-menu mode, so every one on top is
            // popped. A mode of another type on top stops the loop.
            while (Game.serv.input.Peek() is GSMainMenuInputMode)
            {
                Game.serv.input.Pop();
            }

            Game.serv.keyboard.RemoveHandler(this);
            // The handler is reset and then cleared, so GetKeyHandler returns null until the next
            // activation.
            _keyhandler.Reset();
            _keyhandler = null;

            if (showmenu != null)
            {
                showmenu.Hide();
                showmenu = null;
            }

            dialog.Hide();
            dialog = null;

            base.OnDeactivated();
        }

        //--------------------------------------------------------------
        void DoRemoveTopPopup()
        {
            // RemoveTopPopup is only called when a popup is present, so Escape with no popup does
            // nothing.
            if (Game.serv.dialogs.TopPopupUnsafe != null)
                Game.serv.dialogs.RemoveTopPopup();
        }

        //--------------------------------------------------------------
        void DoQuitShowFloorMode()
        {
            // The showmenu null check covers Q being pressed when the show-floor menu was never
            // opened.
            if (showmenu != null)
            {
                showmenu.OnCancel();
            }
        }

        //--------------------------------------------------------------
        private class GSMainMenuInputMode : IInputHandler
        {
            //-----------------------------
            System.Action _callback;

            //-----------------------------
            public GSMainMenuInputMode(System.Action callback)
            {
                this._callback = callback;
            }

            //-----------------------------
            public void OnHandlerActivated()
            {
            }

            //-----------------------------
            public void OnHandlerDeactivated()
            {
                // After deactivation OnCancel finds no callback and reports the cancel as
                // unhandled.
                _callback = null;
            }

            //-----------------------------
            // Interface methods
            public bool OnTouch(UnityEngine.Vector2 pos, Services.Input.InputPhase phase) { return false; }
            public bool OnZoom(UnityEngine.Vector2? pos, float zoom, bool tween) { return false; }
            public bool OnPan(UnityEngine.Vector2 delta, bool tween) { return false; }

            //-----------------------------
            public ReplacementType GetReplacement()
            {
                return ReplacementType.None;
            }

            //-----------------------------
            public bool OnCancel()
            {
                bool handled = false;

                if (_callback != null)
                {
                    _callback();
                    handled = true;
                }

                return handled;
            }
        }
    }
}
