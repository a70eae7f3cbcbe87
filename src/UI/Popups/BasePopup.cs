/*
 * Base for stack-managed popups: OnPushed builds the object and keeps it hidden, OnActivated shows
 * it and may pause the game clock, and OnDeactivated hides it and undoes the pause. OnPopped lets
 * the subclass release its references before the object is destroyed. Subclasses supply creation,
 * initialization and release, and _go is only valid between OnPushed and OnPopped.
 */
using Game.Util;
using MideTra.Collections;
using UnityEngine;

namespace Game.UI.Popups {
    public abstract class BasePopup: ISmartStackElement {
        protected bool _pauses;
        bool _pushed;
        bool _popped;
        protected GameObject _go;

        protected abstract GameObject CreateAndAttachGameObject();
        protected abstract void InitializeGameObject();
        protected abstract void ReleaseGameObject();
        
        public BasePopup() : this(true) {}
        public BasePopup(bool pauses) {
            _pauses = pauses;
        }

        protected virtual bool _dontHide { get { return false; } }
        internal GameObject go { get { return _go; } }

        protected virtual GameObject DestroyGameObject() {
            _go.transform.SetParent(null);
            GameObject.Destroy(_go);
            return null;
        }

        public bool showing { get { return _pushed && !_popped; } }

        public virtual void OnPushed(object stack) {
            _pushed = true;
            _go = CreateAndAttachGameObject();
            UIUtil.AttachSFXToAllButtons(_go);
            InitializeGameObject();
            _go.SetActive(false);
        }

        public virtual void OnActivated() {
            // Pausing is skipped when no game context is initialized; the popup passes itself so
            // that OnDeactivated can unpause the same entry.
            if (_pauses && Game.ctx != null && Game.ctx.Initialized) {
                Game.ctx.clock.Pause(this);
            }

            _go.SetActive(true);
            var uiCanvas = UIUtil.FindCanvas().GetComponent<Canvas>();
            uiCanvas.pixelPerfect = true;
        }

        public virtual void OnDeactivated() {
            UIUtil.ForceHideAllDropdowns(_go);
            var uiCanvas = UIUtil.FindCanvas().GetComponent<Canvas>();
            uiCanvas.pixelPerfect = false;

            if( !_dontHide ) {
                _go.SetActive(false);
            }

            if (_pauses && Game.ctx != null && Game.ctx.Initialized) {
                Game.ctx.clock.Unpause(this);
            }
        }
        
        public virtual void OnPopped() {
            _popped = true;
            // Release runs before destruction so subclasses can still reach _go; DestroyGameObject
            // returns null, which clears the field.
            ReleaseGameObject();
            _go = DestroyGameObject();
        }

        public virtual void Close() {
            Game.serv.dialogs.RemovePopup(this);
        }
    }
}
