/*
 * Connects the game to its music player and interface sound mixer, which it finds by object name
 * when it starts up. Once found, it applies the saved music and effect volumes and starts all
 * tracks one frame later. On each Update it compares the camera's orthographic size with the
 * previous frame. When the size changed or the game clock passed a minute, it sets every track's
 * volume again from the time of day, the camera's floor, the zoom and the global music setting.
 * The volume getters and setters pass straight through to the player, so they need the player to
 * have been found.
 */
using Assets.Code.Music;
using Game.Services.Settings;
using Game.Session.Entities;
using MideTra;
using MideTra.Services;
using UnityEngine;
using Game.Services.Filesystem;
using Game.Util;

namespace Game.Services
{
    public class AudioService : IUpdateService
    {
        private MusicPlayer _player;
        private UIEffectsMixer _uisfx;

        /// <summary>
        /// Channel numbers sent to the player; each one is also the key into
        /// audioSettings.musictracks, so every entry needs a filter there.
        /// </summary>
        private readonly int[] TRACKS = new int[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        public bool initialized { get; private set; }

        public void Initialize()
        {
            // Find another a GameObject by its name instead of using it directly
            // so later we'll have the option to vary it based on some settings perhaps?
            GameObject obj = GameObject.Find("MusicPlayer");
            _player = (obj != null) ? obj.GetComponent<MusicPlayer>() : null;

            if (_player != null)
            {
                // The saved volumes are set before the tracks are started on the next frame.
                GamePreferences gp = Game.serv.saveload.player.prefs.game;

                if (gp != null)
                {
                    _player.SetMusicVolume(gp.music);
                    _player.SetSFXVolume(gp.sfx);
                }

                // Wait until a frame passes to let the audio mixer hook up 
                global::Game.Util.TimerUtil.RunNextFrame(() =>
                {
                    _player.StartAllTracks();
                });

            }
            else
            {
                Logger.Error("Failed to find the music player singleton");
            }

            obj = GameObject.Find("UI FX All");
            _uisfx = (obj != null) ? obj.GetComponent<UIEffectsMixer>() : null;

            if (_uisfx == null)
            {
                Logger.Error("Failed to find the UI SFX singleton");
            }

            // This is set even when one or both lookups failed, so it doesn't tell whether sound
            // is available.
            initialized = true;
        }

        public void Release()
        {
            initialized = false;
            _uisfx = null;
            _player = null;
        }

        /// <summary>
        /// Orthographic sizes from the previous and current Update; both start at 0, so the first
        /// Update with a nonzero size counts as a change.
        /// </summary>
        private float _lastOrtho = 0;
        private float _currentOrtho = 0;
        private bool _cameraOrthoChanged = false;

        public void Update()
        {
            if (_player == null)
            {
                return;
            }

            // The old value is shifted before the new read, so the comparison always spans exactly
            // one frame.
            _lastOrtho = _currentOrtho;
            _currentOrtho = Game.serv.camera.main.orthographicSize;
            _cameraOrthoChanged = _lastOrtho != _currentOrtho;

            // The clock lives in the session context; with no session, volumes stay where they
            // were.
            if (Game.ctx != null)
            {
                if (_cameraOrthoChanged || Game.ctx.clock.DidMinuteChangeOnLastFrame())
                {
                    AdjustMusicVolume();
                }
            }
        }

        public float GetMusicVolume()
        {
            return _player.GetMusicVolume();
        }

        public void SetMusicVolume(float volume)
        {
            _player.SetMusicVolume(volume);
        }

        public float GetSFXVolume()
        {
            return _player.GetSFXVolume();
        }

        public void SetSFXVolume(float volume)
        {
            _player.SetSFXVolume(volume);
        }

        private void AdjustMusicVolume()
        {
            // Global multiplier
            float globalmus = Game.serv.saveload.player.prefs.game.music;

            // Track filters
            Settings.AudioSettings audioSettings = Game.serv.globals.settings.audio;

            // Zoom multiplier
            float ortho = Game.serv.camera.main.orthographicSize;
            // A curve from the settings maps the camera's zoom to a loudness factor, so music
            // loudness can depend on how far out the view is.
            float zoommul = audioSettings.musiczoomvolume.Eval(ortho);

            // hour of day is 0 .. 24
            float hod = Game.ctx.clock.currentHourOfDayF;

            // based on camera position
            float floor = Game.serv.camera.main.transform.position.y / global::Game.Session.Board.Grid.CELLSIZE.y;

            // feed it into each track
            foreach (int ch in TRACKS)
            {
                TrackFilter filter = audioSettings.musictracks[ch];
                float v = filter.GetTrackVolume(hod, floor);
                // The three factors multiply, e.g. filter 0.5, music preference 0.8 and zoom
                // factor 0.5 give 0.2.
                float volume = v * globalmus * zoommul;

                _player.SetVolume(ch, volume);
            }
        }

        public void PlayUISFX(UIEffectType fx)
        {
            // A None effect or a mixer that wasn't found makes the call do nothing.
            if (fx == UIEffectType.None || _uisfx == null)
            {
                //don't play anything
                return;
            }

            _uisfx.PlayUIFX(fx);
        }

        public void PlayCharacterSFX(Entity e, bool happy)
        {
            // Like PlayUISFX, a mixer that wasn't found makes the call do nothing.
            if (_uisfx == null)
            {
                return;
            }

            _uisfx.PlayCharacterFX(e, happy);
        }
    }
}
