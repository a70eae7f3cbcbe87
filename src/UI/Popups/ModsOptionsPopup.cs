/*
 * A pausing options dialog with two toggles that write straight through to the modding log and
 * console settings; its close button removes whatever popup is on top.
 */
using Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Popups {
    public class ModsOptionsPopup : BasePopup {
        /// <summary>
        /// Uses the parameterless base constructor, so this dialog pauses the game clock while
        /// active.
        /// </summary>
        public ModsOptionsPopup() {

        }

        protected override GameObject CreateAndAttachGameObject() {
            return UIUtil.MakeUIPrefab(UIPrefab.ModsOptions, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject() {
            var container = UIUtil.GetChild(_go, "Panel/Container/Options");

            var togglelogging = UIUtil.GetChild(container, "Logging Toggle").GetComponent<Toggle>();
            // isOn is set before the listener is added, so loading the current value does not call
            // OnLogging or OnConsole.
            togglelogging.isOn = Game.serv.log.ModdingLogEnabled;
            togglelogging.onValueChanged.AddListener(OnLogging);

            var toggleconsole = UIUtil.GetChild(container, "Console Toggle").GetComponent<Toggle>();
            toggleconsole.isOn = Game.serv.prolog.IsConsoleEnabled;
            toggleconsole.onValueChanged.AddListener(OnConsole);

            UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Game.serv.dialogs.RemoveTopPopup);
        }

        protected override void ReleaseGameObject() { }

        void OnLogging(bool value) {
            Game.serv.log.ModdingLogEnabled = value;
        }

        void OnConsole(bool value) {
            Game.serv.prolog.IsConsoleEnabled = value;
        }
    }
}
