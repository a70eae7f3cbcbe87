using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Session.Board;
using Game.Services;
using Game.Services.Filesystem;
using Game.UI.Popups;
using Game.Util;
using UnityEngine.UI;

namespace Game.UI.Session.HUD
{
    /// <summary>
    /// Shows at most one hint at a time. A hint counts as seen if it is in the per-save session
    /// history or in the player's persistent progress. Ticking "don't show" writes it to progress
    /// for good.
    /// </summary>
    public class OneTimeHintPanel : BaseDialog, ICancelableHudDialog, ISaveLoadProvider
    {
        public OneTimeHintPanel() : base(true)
        {
        }

        public void ClearHistory()
        {
            _hintHistory.Clear();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.OneTimeHintPanel, UIUtil.FindCanvas());
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetTextMesh(_go, "Text").text = "...";
            UIUtil.GetTextMesh(_go, "Toggle/Label").text = Loc.Get("hud.dontshow");
            UIUtil.GetTextMesh(_go, "Close Button/Text").text = Loc.Get("button.close");
            UIUtil.GetTextMesh(_go, "Goto Button/Text").text = Loc.Get("button.examine");

            UIUtil.GetChild(_go, "Toggle").GetComponent<Toggle>().isOn = false;
            UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
            UIUtil.GetButton(_go, "Goto Button").onClick.AddListener(OnGoto);
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(_go, "Goto Button").onClick.RemoveAllListeners();
            UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Passing false lets a hint appear again this session; it has no effect on the persistent
        /// "don't show" record.
        /// </summary>
        public void SetHintShownForSession(string hintid, bool shown)
        {
            if (shown) {
                _hintHistory[hintid] = true;
            } else {
                if (_hintHistory.ContainsKey(hintid)) _hintHistory.Remove(hintid);
            }
        }

        public bool WasHintShownAlready(string hintid)
        {
            if (_hintHistory.ContainsKey(hintid)) return true;

            var prefs = Game.serv.saveload.player;
            var onetimehints = prefs.progress.onetimehints;
            return onetimehints.ContainsKey(hintid);
        }

        /// <summary>
        /// Checks before the Loc lookup so a seen hint never fetches its text. The localisation key
        /// doubles as the hint id.
        /// </summary>
        public bool MaybeShowHintLoc(string lockey, int eid = 0, GridPosF? pos = null, Action callback = null)
        {
            if (WasHintShownAlready(lockey)) return false;
            return MaybeShowHint(lockey, Loc.Get(lockey), eid, pos, callback);
        }

        /// <summary>
        /// Returns false without queuing when the hint was seen, another hint is open, or a
        /// tutorial is running. A hint refused this way is not recorded, so a later call can still
        /// show it.
        /// </summary>
        public bool MaybeShowHint(string hintid, string message, int eid = 0, GridPosF? pos = null, Action callback = null)
        {
            if (WasHintShownAlready(hintid)) return false;
            if (_ctx.hintid != null) return false;
            if (Game.serv.tutorial.IsAnyRunning) return false;

            // save the state
            _ctx = new Context(hintid, eid, pos, callback);
            // Recorded as shown at open time, not on close, so even a hint closed without the
            // toggle won't repeat this session.
            _hintHistory[hintid] = true;

            // open dialog
            Show();
            UIUtil.GetTextMesh(_go, "Text").text = message;
            // Goto is only offered when there is a position, a callback or a nonzero entity id to
            // go to.
            UIUtil.GetChild(_go, "Goto Button").SetActive(_ctx.HasTarget());
            return true;
        }

        /// <summary>
        /// Priority order: position, then callback, then entity footprint centre. If the entity no
        /// longer exists, the button does nothing.
        /// </summary>
        public void OnGoto()
        {
            if (_ctx.pos != null) {
                PanTo(_ctx.pos.Value);
                return;
            }
            if (_ctx.callback != null) {
                _ctx.callback();
                return;
            }
            var entity = Game.ctx.entityman.Find(_ctx.eid);
            if (entity == null) return;
            GridPosF pos;
            entity.components.placement.GetFootprintCenter(out pos);
            PanTo(pos);
        }

        private void PanTo(GridPosF pos)
        {
            Game.serv.camera.SetPosition(pos.ToWorldPos(), true, 1f);
        }

        public bool    CanCancel() { return true; }
        public void OnCancel()
        {
            // The toggle only saves when a hint is open; hintid is null after a reset.
            if (UIUtil.GetChild(_go, "Toggle").GetComponent<Toggle>().isOn && _ctx.hintid != null) {
                var prefs = Game.serv.saveload.player;
                prefs.progress.onetimehints[_ctx.hintid] = true;
                prefs.SaveProgress();
            }
            // Resetting the context clears hintid, which frees MaybeShowHint to open the next
            // hint.
            _ctx = new Context();
            Hide();
        }

        public Hashtable Save()
        {
            var ht = new Hashtable();
            ht["hintHistory"] = Game.serv.serializer.Serialize(_hintHistory);
            return ht;
        }

        public void Load(Hashtable data)
        {
            // Replaces the whole history with the saved one; nothing is merged with hints already
            // shown.
            _hintHistory = Game.serv.serializer.Deserialize<Dictionary<string, bool>>(data["hintHistory"]);
        }

        public struct Context
        {
            public string hintid;
            public int eid;
            public GridPosF? pos;
            public Action callback;

            public Context(string hintid, int eid, GridPosF? pos, Action callback = null)
            {
                this.hintid = hintid;
                this.eid = eid;
                this.pos = pos;
                this.callback = callback;
            }

            public bool HasTarget()
            {
                // An eid of 0 means no entity.
                return eid != 0 || pos != null || callback != null;
            }
        }

        private Context _ctx;
        private Dictionary<string, bool> _hintHistory = new Dictionary<string, bool>();
    }
}
