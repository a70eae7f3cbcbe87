using System;
using UnityEngine;
using Game;
using Game.Entities.Config;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Session.Assets;
using MideTra.Planner;

namespace Game.Session.Entities.Components {

    // Handles placing and updating unit notifications.
    // Supports multiple active notifications (which may override each other).
    public class NotifComponent : BaseComponent {
        public const String NOTIF_PREFAB = "Unit Notif";

        private NotifState _state;
        private NotifType _topnotif;
        private Bitmask _showing;
        private float _dt;

        // Config object for this component.
        public NotifConfig config {
            get {
                return _baseConfig as NotifConfig;
            }
        }

        public override void OnAfterEntityAdded(bool loaded) {
            base.OnAfterEntityAdded(loaded);
            _state.go = null;
            _state.def = null;
            _topnotif = NotifType.None;
            // The mask has 41 slots, one per notif type value; a type cast above 40 would fall
            // outside it.
            _showing = new Bitmask(41);
            // Keeping None set means the highest set bit is never missing, so removing the last
            // real notif falls back to None and hides the icon.
            _showing.Set((ushort)NotifType.None, true);  // always keep None at bottom
        }

        public override void OnBeforeEntityRemoved(bool shutdown) {
            if (_state.go != null) {
                RemoveAll();
            }
            // Any call to Add, Remove or Toggle after removal would fail on the null mask.
            _showing = null;
            base.OnBeforeEntityRemoved(shutdown);
        }

        // True if some notif is showing.
        public bool IsShowing {
            get {
                return _state.go != null;
            }
        }

        // Toggle the given notification on/off.
        public void Toggle(NotifType type, bool add) {
            // Inhibited types are never added, and also never removed here, so a bit set before
            // inhibition stays until Remove or RemoveAll.
            if (config.IsInhibited(type)) {
                return;
            }
            bool added = IsAdded(type);
            if (add && !added) {
                Add(type);
            }
            if (!add && added) {
                Remove(type);
            }
        }

        // Adds the specified notification, to be shown with the highest priority.
        public void Add(NotifType type) {
            if (config.IsInhibited(type)) {
                return;
            }

            _showing.Set((ushort)type, true);
            Refresh();
        }

        // True if the given notif is currently added.
        public bool IsAdded(NotifType type) {
            return _showing.Get((ushort)type);
        }

        // Removes the specified notification.
        public void Remove(NotifType type) {
            _showing.Set((ushort)type, false);
            Refresh();
        }

        // Removes all notification and sets to none.
        public void RemoveAll() {
            // ClearAll also drops the None bit, so it is set again before Refresh to keep the
            // fallback in place.
            _showing.ClearAll();
            _showing.Set((ushort)NotifType.None, true);
            Refresh();
        }

        private void Refresh() {
            // Find highest priority notif
            int msb = _showing.FindMSBIndex(true);
            // With None always set, this branch is only reached if that bit has been cleared; the
            // icon is then hidden.
            if (msb < 0 || msb >= 41) {
                msb = (int)NotifType.None;
                Logger.Warning("Failed to find notif for " + _entity.GetUniqueName());
            }

            NotifType ntype = (NotifType)msb;
            // Skips rebuilding the icon when the top type is unchanged, so adding a lower-priority
            // notif costs nothing visible.
            if (ntype != _topnotif) {
                ShowOrHide(ntype);
            }
        }

        private void ShowOrHide(NotifType newtop) {
            // The old icon is always destroyed first, so at most one icon object exists per
            // entity.
            if (_state.go != null) {
                UnityEngine.Object.Destroy(_state.go);
                _state.go = null;
                _state.def = null;
                _topnotif = NotifType.None;
            }
            if (newtop != NotifType.None) {
                // Find displace notif, place at center of our entity
                GridPosF bottom;
                _entity.components.placement.GetFootprintCenter(out bottom);
                WorldPos wbottom = Game.ctx.board.grid.GridPosFToWorldPos(bottom);
                _state.def = Game.serv.globals.settings.notifs.Find(newtop);
                _state.go = MakePrefab(newtop);
                // Depth comes from the notif definition's layer so icons sort against other
                // animated layers.
                float z = AnimationEntry.FindDepth(_state.def.layer);
                _state.go.transform.position = new Vector3(wbottom.x, wbottom.y, z);
                // Passing true keeps the world position just set while parenting the icon to this
                // entity.
                _state.go.transform.SetParent(this.gameObject.transform, true);
                _topnotif = newtop;
            }
        }

        private GameObject MakePrefab(NotifType type) {
            UnityEngine.Object prefab = Resources.Load(NOTIF_PREFAB);
            GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            var mapping = go.GetComponent<NotifSpriteMapping>();
            // presuming only one sprite below to adjust
            var mysr = go.GetComponentInChildren<SpriteRenderer>();
            mysr.sprite = mapping.FindSprite(type);

            return go;
        }

        private void Update() {
            if (_state.def == null || !_state.def.pulse) {
                return;
            }
            if (!Game.ctx.clock.paused) {
                _dt += Time.deltaTime;
            }
            // Time is in unpaused seconds; the sine period is 2 * speed, so with speed 1 the icon
            // grows and shrinks once every 2 seconds.
            double arg = _dt * System.Math.PI / _state.def.speed;
            double sine = System.Math.Sin(arg);
            double scale01 = (sine + 1) / 2;
            // Scale runs between 1 and size: with size 1.5, a sine of 0 gives 1.25 and a sine of 1
            // gives 1.5.
            float scale = (float)(1 + (_state.def.size - 1) * scale01);
            _state.go.transform.localScale = new Vector3(scale, scale, 1);
        }
    }

}
