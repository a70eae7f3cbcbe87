/*
 * Hosts the game's dialogs and the popup stack. Only the top popup is active: adding a popup
 * deactivates the one below, and removing the top one activates the next. Popups pause the game
 * clock themselves while active, when they ask to. Dialogs are shown and hidden independently of
 * the stack.
 */
using System.Collections.Generic;
using Game.UI;
using Game.UI.Popups;
using Game.Util;
using MideTra.Services;
using UnityEngine;

namespace Game.Services
{
    public class DialogService : IService
    {
        private List<BasePopup> _popups;

        public void Initialize()
        {
            _popups = new List<BasePopup>();
        }

        /// <summary>
        /// Popups still open at shutdown are dropped without their callbacks, since the services
        /// they release into are gone by then.
        /// </summary>
        public void Release()
        {
            _popups = null;
        }

        /// <summary>
        /// The top popup, or null when none is open.
        /// </summary>
        public BasePopup TopPopupUnsafe
        {
            get { return _popups.Count > 0 ? _popups[_popups.Count - 1] : null; }
        }

        public void AddPopup(BasePopup popup)
        {
            var top = TopPopupUnsafe;
            if (top != null)
            {
                top.OnDeactivated();
            }
            _popups.Add(popup);
            popup.OnPushed(this);
            popup.OnActivated();
        }

        public void AddPopup<T>() where T : BasePopup, new()
        {
            AddPopup(new T());
        }

        /// <summary>
        /// A popup below the top is inactive already, so it is only taken out; the top one is
        /// deactivated first and the next one activated after. A popup not on the stack is ignored.
        /// </summary>
        public void RemovePopup(BasePopup popup)
        {
            int index = _popups.IndexOf(popup);
            if (index < 0)
            {
                return;
            }

            bool wastop = index == _popups.Count - 1;
            if (wastop)
            {
                popup.OnDeactivated();
            }
            _popups.RemoveAt(index);
            popup.OnPopped();

            var top = TopPopupUnsafe;
            if (wastop && top != null)
            {
                top.OnActivated();
            }
        }

        public void RemoveTopPopup()
        {
            var top = TopPopupUnsafe;
            if (top != null)
            {
                RemovePopup(top);
            }
        }

        /// <summary>
        /// Activates the top popup again, e.g. once a session is running so that it pauses the
        /// clock, and brings it in front of anything created since.
        /// </summary>
        public void RefreshTopPopup()
        {
            var top = TopPopupUnsafe;
            if (top == null)
            {
                return;
            }
            top.OnDeactivated();
            top.go.transform.SetAsLastSibling();
            top.OnActivated();
        }

        public void ShowDialog(BaseDialog dialog)
        {
            dialog.OnShow();
        }

        public void HideDialog(BaseDialog dialog)
        {
            dialog.OnHide();
        }

        /// <summary>
        /// The scale from canvas units to screen pixels.
        /// </summary>
        public float GetUIScaleFactor()
        {
            return UIUtil.FindCanvas().GetComponent<Canvas>().scaleFactor;
        }
    }
}
