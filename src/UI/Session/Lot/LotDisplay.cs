using UnityEngine;
using UnityEngine.UI;
using Game.Util;
using Game.Services;
using Game.Session.Board;
using Game.Systems.Events;

namespace Game.UI.Session.Lot
{
    /// <summary>
    /// Lot grid overlay together with its info box in either full or minimized form.
    /// </summary>
    public class LotDisplay
    {
        public bool showing { get; private set; }
        private LotGrid _grid;
        private LotInfoDialog _info;
        private LotInfoDialogMinimized _infomin;
        private bool _minimized;

        public LotDisplay()
        {
            
        }

        public void Initialize()
        {
            _grid = new LotGrid();
            _grid.Initialize();

            _info = new LotInfoDialog();
            _info.Initialize();

            _infomin = new LotInfoDialogMinimized();
            _infomin.Initialize();

            Game.serv.camera.OnCameraPositionChanged.Add(OnCameraMovement);
            Game.serv.camera.OnCameraZoomChanged.Add(OnCameraMovement);

            Game.ctx.board.space.onLotBoundsChanged.Add(OnLotBoundsChanged);
        }

        /// <summary>
        /// Unsubscribes before hiding and releasing, so no camera or bounds callback can reach a
        /// released grid.
        /// </summary>
        public void Release()
        {
            Game.ctx.board.space.onLotBoundsChanged.Remove(OnLotBoundsChanged);
            Game.serv.camera.OnCameraPositionChanged.Remove(OnCameraMovement);
            Game.serv.camera.OnCameraZoomChanged.Remove(OnCameraMovement);

            ShowLotDisplay(false);

            _infomin.Release(); _infomin = null;
            _info.Release(); _info = null;
            _grid.Release(); _grid = null;
        }

        /// <summary>
        /// While hidden the grid is not moved; showing it again is left to the grid's own Show.
        /// </summary>
        private void OnCameraMovement()
        {
            if (showing)
            {
                _grid.RepositionElements();
            }
        }

        private void OnLotBoundsChanged()
        {
            if (showing)
            {
                _grid.RecreateAllRulers();
            }
        }


        public void Toggle()
        {
            ShowLotDisplay(!showing);
        }

        public void ShowInfoBox(bool minimized)
        {
            if (minimized)
            {
                _info.Hide();
                _infomin.Show();
            }
            else
            {
                _info.Show();
                _infomin.Hide();
            }
            // Remembered so that showing the overlay again brings back the same box size.
            _minimized = minimized;
        }

        public void ShowLotDisplay(bool show)
        {
            var canvas = UIUtil.FindCanvas();
            bool visible = canvas.GetComponent<Canvas>().enabled;
            // With the UI canvas disabled the call does nothing at all, and showing keeps its old
            // value.
            if (!visible) return;

            if (show && !showing)
            {
                _grid.Show();
                ShowInfoBox(_minimized);
            }

            if (!show && showing)
            {
                _grid.Hide();
                _info.Hide();
                _infomin.Hide();
            }

            // Set on every call that gets past the canvas check, even when nothing changed.
            showing = show;
        }
    }
}
