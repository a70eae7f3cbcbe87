using UnityEngine;
using UnityEngine.UI;
using Game.Util;
using Game.Services;
using Game.Systems.Events;
using Game.Session.Input;
using Game.Session.Entities;
using System;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Entities.Components;
using Game.Session.Board;
using MideTra.AI;
using Game.AI;
using Game.AI.Actions;

namespace Game.UI.Session.InfoDialogs
{
    /// <summary>
    /// Placement panel that follows paint mode: shown when it starts, refreshed as the cursor
    /// moves, hidden before it ends.
    /// </summary>
    public class EntityPlacementDialog : EntityInfoDialog
    {
        public EntityPlacementDialog() : base(false, true)
        {

        }

        internal override void Initialize()
        {
            base.Initialize();
            Game.ctx.events.AddListener(GameEventType.PaintModeAfterStarted, OnStarted);
            Game.ctx.events.AddListener(GameEventType.PaintModeCursorMoved, OnMove);
            Game.ctx.events.AddListener(GameEventType.PaintModeBeforeEnded, OnEnded);
        }

        /// <summary>
        /// Listeners come off before the base release, mirroring the order they were added in
        /// Initialize.
        /// </summary>
        internal override void Release()
        {
            Game.ctx.events.RemoveListener(GameEventType.PaintModeAfterStarted, OnStarted);
            Game.ctx.events.RemoveListener(GameEventType.PaintModeCursorMoved, OnMove);
            Game.ctx.events.RemoveListener(GameEventType.PaintModeBeforeEnded, OnEnded);
            base.Release();
        }

        protected override GameObject CreateGameObject()
        {
            return UIUtil.MakeUIPrefab(UIPrefab.HUDInfoPlacement, UIUtil.FindCanvas(), 0, 0);
        }

        protected override void InitializeGameObject()
        {
            UIUtil.GetTextMesh(_go, "Cancel Button/Text").text = Loc.Get("button.cancel");
            UIUtil.GetButton(_go, "Cancel Button").onClick.AddListener(OnCancel);

            UIUtil.GetTextMesh(_go, "Body").text = String.Empty;
        }

        protected override void ReleaseGameObject()
        {
            UIUtil.GetButton(_go, "Cancel Button").onClick.RemoveAllListeners();
        }

        protected override void RefreshContents()
        {
            string title = String.Empty;
            string body = String.Empty;
            bool goodPlacement = false;

            // Outside paint mode title and body stay empty and the placement counts as bad, but
            // the footer is still added.
            if (Game.serv.input.Peek() is AbstractPaintInputMode paintmode)
            {
                paintmode.GetInfoText(out title, out body, out goodPlacement);
            }
            body += Loc.Get("ui.placing.footer");

            // Yellow tape marks a good spot and white a bad one; exactly one of them is visible.
            UIUtil.GetChild(_go, "BG Tape Yellow").SetActive(goodPlacement);
            UIUtil.GetChild(_go, "BG Tape White").SetActive(!goodPlacement);

            UIUtil.GetTextMesh(_go, "Title").text = title;
            UIUtil.GetTextMesh(_go, "Body").text = body;
        }

        public override void OnCancel()
        {
            // Going back to the default input mode ends paint mode, which fires its end event and
            // hides this panel as well.
            DefaultInputMode.Start(false);
            base.OnCancel();
        }

        private void OnStarted(GameEvent gev)
        {
            Entity entity = Game.ctx.entityman.Find(gev.eid);
            Show(entity);
        }

        private void OnMove(GameEvent gev)
        {
            // The entity is swapped only when the cursor event names a different one, but the text
            // is refreshed on every move.
            if (gev.eid != _eid)
            {
                Entity entity = Game.ctx.entityman.Find(gev.eid);
                SetEntity(entity);
            }
            RefreshContents();
        }

        private void OnEnded(GameEvent gev)
        {
            Hide();
        }
    }
}
