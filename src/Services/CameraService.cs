/*
 * Owns the main camera and the screen settings. At Initialize it uses the largest listed
 * resolution on a first session (and saves that choice) or restores the saved resolution
 * otherwise, caps the frame rate on desktop, resets the view and finds the screenshot camera. Zoom
 * and position changes go through two helpers, either at once or as LeanTween value tweens on the
 * camera's GameObject. Each step is clamped to the board's viewport bounds and fires the matching
 * listeners. CycleCamera steps through three stored views, and screenshots render the main camera
 * into a render texture that is reused between calls.
 */
using MideTra;
using MideTra.Services;
using MideTra.Util;
using UnityEngine;
using UnityEngine.UI;
using Game.Session.Board;
using System;
using Game.Services.Filesystem;

namespace Game.Services
{
    public class CameraService : IUpdateService
    {
        /// <summary>
        /// These listeners are invoked every time the helpers apply a position or zoom, including
        /// on each tween step.
        /// </summary>
        public Listeners OnCameraPositionChanged;
        public Listeners OnCameraZoomChanged;

        /// <summary>
        /// Zoom values are orthographic sizes, which are half the visible height in world units.
        /// </summary>
        public static readonly float MIN_ZOOM = 150f;
        public static readonly float INITIAL_ZOOM = 500f;
		
        public static readonly Vector2 INITIAL_POS = new Vector2(0, 20f);

        public static readonly string SCREENSHOT_CAMERA_NAME = "Screenshot Camera";

        /// <summary>
        /// _cyclePos remembers the view to return to, and _cycleState is the next step of
        /// CycleCamera (0, 1 or 2).
        /// </summary>
        private Vector2 _cyclePos = INITIAL_POS;
        private int _cycleState = 0;

        /// <summary>
        /// This is static, so it is shared by every instance and marks whether a SetPosition tween
        /// is running.
        /// </summary>
        private static bool _isTweeningPosition = false;


        public CameraService() {}

        public FullsizeScreenshot screenshot { get; private set; }
        public Camera main { get; private set; }

        public bool isShaking { get; set; }

        public void Initialize()
        {
            main = Camera.main;

            OnCameraPositionChanged = new Listeners();
            OnCameraZoomChanged = new Listeners();

            if (Game.serv.saveload.isFirstSession)
            {
                ForceFullscreenMaxRes();
            }
            else
            {
                RestoreRes();
            }
            
            CapFramerate();
            ResetCameraPositionAndZoom();

            // The scene needs an object with this name and a FullsizeScreenshot component, or the
            // next call fails.
            screenshot = GameObject.Find(SCREENSHOT_CAMERA_NAME).
                                    GetComponent<FullsizeScreenshot>();

            screenshot.SetCamera();
        }

        public void Release()
        {
            OnCameraZoomChanged.Clear();
            OnCameraPositionChanged.Clear();

            screenshot = null;
            main = null;

            if (_scrTx != null)
            {
                UnityEngine.Object.Destroy(_scrTx);
                UnityEngine.Object.Destroy(_scr);

                _scrTx = null;
                _scr = null;
            }
        }

        public void Update()
        {
            if (isShaking)
            {
                // The integer Range leaves out its upper bound, so this adds -10, 0 or 10 each
                // frame; the offsets build up and are not undone here.
                float nextShake = UnityEngine.Random.Range(-1, 2) * 10f;
                main.transform.localPosition += new Vector3(nextShake, 0f, 0f);
            }
        }

        public void ResetCameraPositionAndZoom()
        {
            // The zoom is applied first so that the position is clamped against the initial zoom
            // and not against the old one.
            SetZoom(INITIAL_ZOOM, false, .3f);
            SetPosition(INITIAL_POS, false, 1f);
        }

        public void CycleCamera()
        {
            Vector2 centerPos = GetPosition();

            // SetPosition sets _cycleState back to 0, so each branch assigns the new state after
            // its call. Steps: save the view and go to the top floor, then go near the ground,
            // then go back to the saved view.
            if (_cycleState == 0)
            {
                // The top of the tower in world units, e.g. 12 floors with a cell height of 10
                // gives 120.
                float maxHeight = Game.ctx.board.space.stats.maxFloor *
                                  Grid.CELLSIZE.y;

                _cyclePos = centerPos;

                SetPosition(new Vector2(centerPos.x, maxHeight), true, 1.0f);

                _cycleState = 1;
            }
            else if (_cycleState == 1)
            {
                SetPosition(new Vector2(centerPos.x, 20f), true, 1.0f);

                _cycleState = 2;
            }
            else
            {
                SetPosition(_cyclePos, true, 1.0f);
                _cycleState = 0;
            }
        }

        private void CapFramerate()
        {
            if (Game.settings.isDesktop)
            {
                // Only desktop builds get a fixed 60 frames per second; other platforms keep the
                // engine default.
                Application.targetFrameRate = 60;
            }
        }

        private void ForceFullscreenMaxRes()
        {
            if (!Game.settings.isDesktop)
            {
                return;
            }

            Resolution[] resolutions = Screen.resolutions;

            if (resolutions.Length == 0)
            {
                return;
            }

            //use max resolution
            Resolution res = resolutions[resolutions.Length - 1];

            // The largest resolution is stored as fullscreen and saved, so later sessions take the
            // RestoreRes path.
            Game.serv.saveload.player.prefs.game.SetResolution(res.width, res.height, true);
            Game.serv.saveload.player.SavePrefs();
        }

        private void RestoreRes()
        {
            if (!Game.settings.isDesktop)
            {
                return;
            }

            GamePreferences prefs = Game.serv.saveload.player.prefs.game;

            // A zero width or height means no resolution was saved, so the current one is kept.
            if (prefs.width == 0 || prefs.height == 0)
            {
                return;
            }

            prefs.SetResolution(prefs.width, prefs.height, prefs.fullscreen);
        }

        public float ratioPixelsPerWorldUnit
        {
            // The orthographic size is half the screen height in world units, e.g. a height of
            // 1000 pixels at size 500 gives 1 pixel per unit.
            get { return Screen.height / (2.0f * main.orthographicSize); }
        }

        public float ratioWorldUnitsPerPixel
        {
            get { return (2.0f * main.orthographicSize) / Screen.height; }
        }

        public Vector2 WorldToScreenPos(WorldPos pos)
        {
            return main.WorldToScreenPoint(pos);
        }

        public Vector3 ScreenToScenePos(Vector2 screenPos, float worldDepth = 0.0f)
        {
            // The z value is the distance from the camera to the plane at worldDepth, e.g. a
            // camera at z -10 and a depth of 0 give 10.
            return main.ScreenToWorldPoint( 
                       new Vector3(screenPos.x, screenPos.y, 
                                   worldDepth - main.transform.position.z ) );
        }

        public WorldPos ScreenToWorldPos(Vector2 screenPos, float worldDepth = 0.0f)
        {
            Vector3 worldPoint = ScreenToScenePos(screenPos, worldDepth);
            return new WorldPos(worldPoint.x, worldPoint.y);
        }

        // Should be in a graphic settings service

        public bool IsQualityHighest
        {
            get
            { 
                // The highest level is the last index of the quality names.
                return QualitySettings.GetQualityLevel() == 
                       QualitySettings.names.Length - 1; 
            }
        }

        public bool IsQualityLowest
        {
            get { return QualitySettings.GetQualityLevel() == 0; }
        }

        /////// ZOOM

        public float GetZoom() { return main.orthographicSize; }

        public void SetZoom(float zoom, bool tween, float tweenSeconds = .3f)
        {
            // The target is clamped before tweening, and the helper clamps again at each step.
            zoom = ClampZoom(zoom);

            if (tween)
            {
                float startze = main.orthographicSize;
                float endze = zoom;

                // This cancels every tween on the camera object, including position tweens.
                LeanTween.cancel(main.gameObject);
                LeanTween.value(main.gameObject, CameraZoomHelper, startze, 
                                           endze, tweenSeconds).
                          setEase(LeanTweenType.easeOutQuad);
            }
            else
            {
                CameraZoomHelper(zoom);
            }
        }

        void CameraZoomHelper(float val)
        {
            val = ClampZoom(val);

            main.orthographicSize = val;

            // A larger zoom can push the view past the bounds, so the position is clamped again
            // with the new zoom.
            Vector2 camPos = ClampPos(main.transform.position, val);

            main.transform.position = new Vector3(camPos.x, camPos.y,
                                                  main.transform.position.z);

            Game.serv.camera.OnCameraZoomChanged.Invoke();
        }

        /////// POS

        public Vector2 GetPosition()
        {
            Vector3 pos = main.transform.position;
            return new Vector2(pos.x, main.transform.position.y);
        }

        public void SetPosition(float x, float y, bool tween, 
                                float tweenSeconds = 1.0f)
        {
            SetPosition(new Vector2(x, y), tween, tweenSeconds);
        }

        /// <summary>
        /// This is static so that one cached delegate, pr, can be reused as the completion
        /// callback.
        /// </summary>
        private static void ResetIsTweeningPosition()
        {
            _isTweeningPosition = false;
        }

        public void SetPosition(Vector2 pos, bool tween, float tweenSeconds = 1.0f)
        {
            // Any move, including those made by CycleCamera, ends the cycle.
            _cycleState = 0;

            // A running position tween is stopped first so that two tweens don't both drive the
            // camera; the cancel also stops zoom tweens on the same object.
            if (_isTweeningPosition) {
                LeanTween.cancel(main.gameObject);
                ResetIsTweeningPosition();
            }

            if (tween)
            {
                Vector2 startPos = main.transform.position;
                Vector2 endPos = pos;

                LTDescr descr = LeanTween.value(main.gameObject, 
                                                CameraPosHelper, startPos, 
                                                endPos, tweenSeconds);

                // The delegate is created once and reused for every tween's completion callback.
                if (pr == null) {
                    pr = ResetIsTweeningPosition;
                }

                // Completion clears the flag so the next SetPosition doesn't cancel anything.
                descr.setOnComplete(pr).setEase(LeanTweenType.easeOutQuad);

                _isTweeningPosition = true;
            }
            else
            {
                CameraPosHelper(pos);
            }
        }

        private static System.Action pr;

        public void TutorialTweenPositionAndZoom(Vector2 pos, float zoom, 
                                                 float tweenSeconds = 1.0f)
        {
            // Position and zoom tween over the same duration; the position eases in and out, while
            // the zoom only eases out. This leaves _isTweeningPosition unchanged.
            Vector2 startPos = main.transform.position;
            float startze = main.orthographicSize;

            LeanTween.cancel(main.gameObject);

            LeanTween.value(main.gameObject, CameraPosHelper, startPos, pos,
                            tweenSeconds).setEase(LeanTweenType.easeInOutQuad);

            LeanTween.value(main.gameObject, CameraZoomHelper, startze, zoom,
                            tweenSeconds).setEase(LeanTweenType.easeOutQuad);
        }

        void CameraPosHelper(Vector2 pos)
        {
            pos = ClampPos(pos, GetZoom());

            main.transform.position = new Vector3(pos.x, pos.y,
                                                  main.transform.position.z);

            Game.serv.camera.OnCameraPositionChanged.Invoke();
        }

        public float ClampZoom(float zoom)
        {
            // With no session context the zoom is returned unchanged.
            float ret = zoom;

            if (Game.ctx != null) //can't clamp if we don't have this
            {
                Rect viewport = BoardManager.GenerateViewportBounds();

                if (zoom < MIN_ZOOM)
                {
                    ret = MIN_ZOOM;
                }

                // The visible width is aspect × size × 2, e.g. aspect 1.6 at zoom 500 gives 1600.
                // With a viewport 1200 wide the result becomes 1200 / 1.6 × 0.5 = 375. When both
                // limits apply, the width limit wins because it is assigned last.
                float width = (main.aspect * zoom) * 2;

                if (width > viewport.width)
                {
                    ret = (viewport.width / main.aspect) * .5f;
                }
            }

            return ret;
        }

        private Vector2 ClampPos(Vector2 pos, float zoom)
        {
            Vector2 ret = pos;

            if (Game.ctx != null) //can't clamp if we don't have this
            {
                Rect viewport = BoardManager.GenerateViewportBounds();

                // These are half-extents: the orthographic size is half the height, and width is
                // half the visible width.
                float height = zoom;
                float width = main.aspect * height;

                float right = pos.x + width;

                // The view is shifted back inside by the overshoot, e.g. xMax 1000, x 900 and
                // half-width 200 give right 1100, a diff of -100 and x 800. Each check uses the
                // unshifted pos.
                if (right > viewport.xMax)
                {
                    float diff = viewport.xMax - right;
                    ret.x += diff;
                }

                float left = pos.x - width;

                if (left < viewport.xMin)
                {
                    float diff = viewport.xMin - left;
                    ret.x += diff;
                }

                float top = pos.y + height;

                if (top > viewport.yMax)
                {
                    float diff = viewport.yMax - top;
                    ret.y += diff;
                }

                float bottom = pos.y - height;

                if (bottom < viewport.yMin)
                {
                    float diff = viewport.yMin - bottom;
                    ret.y += diff;
                }
            }

            return ret;
        }

        /// <summary>
        /// The render target and the texture it is read into are kept and reused while the
        /// requested size stays the same.
        /// </summary>
        private RenderTexture _scrTx = null;
        private Texture2D _scr = null;

        public byte[] TakeScreenshotForSavefile(int width = 400, int height = 400)
        {
            return TakeScreenshot(width, height, false);
        }

        public byte[] TakeScreenshot(int width, int height, bool asJpg)
        {
            if (_scrTx != null)
            {
                if (_scrTx.width != width || _scrTx.height != height)
                {
                    //size changed since last time. Destroy the previous ones and recreate
                    UnityEngine.Object.Destroy(_scrTx);
                    UnityEngine.Object.Destroy(_scr);

                    _scrTx = null;
                    _scr = null;
                }
            }

            if (_scrTx == null)
            {
                // The render texture gets a 24-bit depth buffer.
                _scrTx = new RenderTexture(width, height, 24);
                _scr = new Texture2D(width, height);
            }

            Camera cam = main;

            // The main camera renders one frame into the texture, then its target is reset so that
            // normal screen rendering continues.
            cam.targetTexture = _scrTx;
            cam.Render();
            cam.targetTexture = null;

            // ReadPixels copies from the active render texture, so that texture is made active
            // only for the copy.
            RenderTexture.active = _scrTx;
            _scr.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            RenderTexture.active = null;

            // JPG encoding uses quality 90; despite its name, pngShot holds either format.
            byte[] pngShot = (asJpg) ? _scr.EncodeToJPG(90) : _scr.EncodeToPNG();
            return pngShot;
        }
    }
}
