/*
 * Base for in-game dialogs, covering their GameObject lifecycle, open and close sounds, and a
 * showing flag. Show and Hide forward to the dialogs service only when the flag would change, so
 * repeated calls do nothing. OnShow creates the object, attaches button sound effects, plays the
 * open sound, initializes and then sets showing. OnHide clears showing first, plays the close
 * sound, releases and then destroys the object.
 */
using UnityEngine;
using Game.Util;

namespace Game.UI
{

    public abstract class BaseDialog
    {
        public static readonly Color NewButtonColor = new Color32(255, 180, 40, 255);
        protected GameObject _go;
        protected bool _silent = false;

        public BaseDialog(bool silent = false)
        {
            _silent = silent;
        }

        // external state

        public bool showing { get; protected set; }

        // go initialization -- called just before showing and just after hiding

        protected abstract GameObject CreateGameObject();
        protected abstract void InitializeGameObject();
        protected abstract void ReleaseGameObject();
        /// <summary>
        /// Unity's Destroy runs at the end of the frame, so the object is detached from its parent
        /// first to drop out of the hierarchy at once. The null return lets callers clear _go in
        /// one assignment.
        /// </summary>
        protected virtual GameObject DestroyGameObject()
        {
            _go.transform.SetParent(null);
            UnityEngine.Object.Destroy(_go);
            return null;
        }

        // convenient shared code

        internal virtual void Initialize()
        {

        }
        internal virtual void Release() // called on dispose
        {

        }

        protected virtual Assets.Code.Music.UIEffectType GetDialogSound(bool open)
        {
            // A silent dialog plays Silence both when opening and when closing.
            return _silent ? Assets.Code.Music.UIEffectType.Silence : open ? Assets.Code.Music.UIEffectType.UI_PopUp_Open_01 : Assets.Code.Music.UIEffectType.UI_PopUp_Close_01;
        }
        // api
        public virtual void OnShow()
        {
            _go = CreateGameObject();
            // Sound effects are attached right after creation, before subclass initialization
            // runs.
            UIUtil.AttachSFXToAllButtons(_go);
            Game.serv.audio.PlayUISFX(GetDialogSound(true));
            InitializeGameObject();
            showing = true;
        }
        public virtual void OnHide()
        {
            // The flag is cleared before the object is torn down, so Show and Hide see the dialog
            // as hidden during teardown.
            showing = false;
            Game.serv.audio.PlayUISFX(GetDialogSound(false));
            ReleaseGameObject();
            _go = DestroyGameObject();
        }
        public void Show()
        {
            if (!showing)
            {
                Game.serv.dialogs.ShowDialog(this);
            }
        }
        public void Hide()
        {
            if (showing)
            {
                Game.serv.dialogs.HideDialog(this);
            }
        }
        public void Toggle()
        {
            if (showing)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
    }
}
