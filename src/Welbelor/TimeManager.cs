/*
 * Pauses in two steps. PauseGame applies the pause snapshot and freezes menu input right away.
 * Update then stops time and pauses the FMOD "bus:/game" bus once both a real-time delay and a
 * minimum frame count have passed. UnpauseGame undoes all of this, but it resumes the bus only if
 * the deferred pause actually completed. Update handles, in priority order, a pending reload
 * unpause, a pending pause and then an unpause that waits for the scene activator to run.
 */
using FMODUnity;
using UnityEngine;

namespace Welbelor
{
    public class TimeManager : MonoBehaviour
    {
        [SerializeField] private float _pauseAudioDelay = 0.012f;
        [SerializeField] private int _pauseAudioMinFrameDiff = 1;

        [SerializeField] private float _unpauseOnReloadDelay = 0.012f;

        /// <summary>
        /// Time and frame of the last PauseGame call. Update measures both delays from them.
        /// </summary>
        private float _pauseRequestTime;
        private int _pauseRequestFrame;
        private bool _isPausing;
        private bool _isWaitingToUnpause;

        private bool _isReloading;
        private float _reloadRequestTime;

        public bool IsPaused { get; private set; }
        public bool IsPausing => _isPausing;

        public void PauseGame(bool playPauseAudio = false)
        {
            // A new pause cancels any unpause queued by UnpauseWhenLoaded, so loading cannot undo
            // it.
            if (_isWaitingToUnpause)
                CancelScheduledUnpause();

            SetPauseAudioSnapshot(true);
            if (playPauseAudio && AudioGlobals.instance != null && Globals.instance != null && Globals.instance.sceneActivator != null && Globals.instance.sceneActivator.IsRunning)
                AudioGlobals.instance.audioUI.OnPausedAudio();

            PlayerInput.inputFrozenByMenu = true;
            // IsPaused stays false until Update completes the pause.
            _isPausing = true;
            _pauseRequestTime = Time.realtimeSinceStartup;
            _pauseRequestFrame = Time.frameCount;
        }

        public void UnpauseGame(bool playUnpauseAudio = false, bool keepInputFrozen = false)
        {
            // Unpausing during the pending window cancels the deferred step, so timeScale never
            // reaches 0.
            if (_isPausing)
                _isPausing = false;

            PlayerInput.Actions.ClearInputState();
            PlayerInput.inputFrozenByMenu = keepInputFrozen;
            Time.timeScale = 1;
            SetPauseAudioSnapshot(false);
            // The bus is paused only when IsPaused became true, so it is resumed only in that
            // case.
            if (IsPaused)
                UnpauseAudio(playUnpauseAudio);
            IsPaused = false;
        }

        public void UnpauseWhenLoaded()
        {
            _isWaitingToUnpause = true;
        }

        public void CancelScheduledUnpause()
        {
            _isWaitingToUnpause = false;
        }

        public void PrepareForGameReload()
        {
            if (AudioGlobals.instance != null)
                AudioGlobals.instance.PrepareForLoadState();

            _reloadRequestTime = Time.realtimeSinceStartup;
            // While this is set, Update skips pending pauses and load unpauses until the reload
            // unpause runs.
            _isReloading = true;
        }

        private void Update()
        {
            if (_isReloading)
            {
                if (Time.realtimeSinceStartup - _reloadRequestTime > _unpauseOnReloadDelay)
                {
                    // Input stays frozen by the menu after the reload unpause.
                    UnpauseGame(keepInputFrozen: true);
                    _isReloading = false;
                }
            }
            else if (_isPausing)
            {
                var realTimeSinceStartup = Time.realtimeSinceStartup;
                var frameCount = Time.frameCount;
                // Example with the defaults, 0.012 s and 1 frame: a request at frame 100 and 5.000
                // s completes on frame 101 at 5.017 s. That is more than 0.012 s and at least 1
                // frame.
                if (realTimeSinceStartup - _pauseRequestTime > _pauseAudioDelay && frameCount - _pauseRequestFrame >= _pauseAudioMinFrameDiff)
                {
                    Time.timeScale = 0f;
                    PauseAudio();
                    IsPaused = true;
                    _isPausing = false;
                }
            }
            else if (_isWaitingToUnpause && Globals.instance.sceneActivator.IsRunning)
            {
                UnpauseGame();
                _isWaitingToUnpause = false;
            }
        }

        private void SetPauseAudioSnapshot(bool state)
        {
            if (AudioGlobals.instance != null)
            {
                if (state)
                    Audio.Play(AudioGlobals.instance.snapshotPause, this);
                else
                    Audio.Stop(AudioGlobals.instance.snapshotPause, this);
            }
        }

        private void PauseAudio()
        {
            // The default bus is replaced by getBus when an audio system exists.
            FMOD.Studio.Bus bus = new FMOD.Studio.Bus();
            if (AudioSystem.instance != null)
            {
                AudioSystem.instance.studioSystem.getBus("bus:/game", out bus);
                bus.setPaused(true);
            }
        }

        private void UnpauseAudio(bool playUnpauseAudio = false)
        {
            if (playUnpauseAudio && AudioGlobals.instance != null && Globals.instance != null && Globals.instance.sceneActivator != null && Globals.instance.sceneActivator.IsRunning)
                AudioGlobals.instance.audioUI.OnUnpauseAudio();

            FMOD.Studio.Bus bus = new FMOD.Studio.Bus();
            if (AudioSystem.instance != null)
            {
                AudioSystem.instance.studioSystem.getBus("bus:/game", out bus);
                bus.setPaused(false);
            }
        }
    }
}
