/*
 * Splash-screen area that, while shown, renders through its own camera in place of another one. It
 * plays ambience, music and scattered audio and turns lighting culling on. Hide re-enables the
 * camera that Show disabled, stops the audio and turns culling off. After a real-time delay,
 * Update unloads the scene this object lives in and calls the callback. Show has to run before
 * Hide for a camera to be restored.
 */
using UnityEngine;

namespace Welbelor
{
    public class StateLoaderSplashScreenArea : MonoBehaviour
    {
        [SerializeField] private Camera _camera;
        [SerializeField] private LightVolume _lightVolume;
        [SerializeField] private GuidReference _vistaCameraRef;
        [SerializeField] private float _unloadDelay = 1f;
        [SerializeField] private float _unloadDelayImmediate = 0.5f;

        private bool _hiding;
        private float _hideRequestTime;

        /// <summary>
        /// Camera that Show switched off and Hide switches back on.
        /// </summary>
        private Camera _deactivatedCamera;
        /// <summary>
        /// Set by Show for the intro state. Once true, every later Hide opens the intro screen.
        /// </summary>
        private bool _showIntroOnHide;

        [Header("Audio")]
        [SerializeField] private AudioSourceController audAmbience;
        [SerializeField] private AudioScatterer audioScatterer;
        [SerializeField] private AudioSourceController audMusic;
        
        public bool IsVisible => _camera.gameObject.activeInHierarchy && _camera.enabled;

        public void Show(LoadGameStateSystem.GameStates currentState)
        {
            if (!_camera.gameObject.activeInHierarchy) _camera.gameObject.SetActive(true);

            // In the intro state the vista camera, found through its GUID reference, gives up
            // rendering. Otherwise the main game camera does.
            if (currentState == LoadGameStateSystem.GameStates.intro)
            {
                _showIntroOnHide = true;
                _deactivatedCamera = _vistaCameraRef.gameObject.GetComponent<Camera>();
            }
            else
            {
                _deactivatedCamera = Globals.cameraScript.cameraComponent;
            }

            _deactivatedCamera.enabled = false;
            _camera.enabled = true;

            Audio.Play(audAmbience, this);
            Audio.Play(audMusic, this);
            audioScatterer.gameObject.SetActive(true);

            CullIn(true);
        }

        /// <summary>
        /// Passes the flag to the indirect atlas and to the direct light. Each is skipped if it is
        /// missing.
        /// </summary>
        private void CullIn(bool culledIn)
        {
            if (_lightVolume != null)
            {
                if (_lightVolume.indirect.gameObject != null)
                    _lightVolume.indirect.gameObject.GetComponent<IndirectAtlas>().SetCulling(culledIn);

                if (_lightVolume.direct != null)
                    _lightVolume.direct.SetCulling(culledIn);
            }
        }


        /// <summary>
        /// Stops only the audio and scatterer started in Show. Hide calls it as well.
        /// </summary>
        public void PrepareForHiding()
        {
            Audio.Stop(audAmbience, this);
            Audio.Stop(audMusic, this);
            audioScatterer.gameObject.SetActive(false);
        }

        public void Hide(bool immediate, System.Action callback = null)
        {
            if (_deactivatedCamera)
                _deactivatedCamera.enabled = true;
            _camera.enabled = false;

            if (_showIntroOnHide)
                Globals.uiManager.ShowScreen(UI.UIScreenType.Intro);

            // Real time is used so the unload delay still runs while Time.timeScale is 0.
            _hideRequestTime = Time.realtimeSinceStartup;
            _hiding = true;

            PrepareForHiding();

            CullIn(false);

            // These flags are read by Update and stay in effect until the unload happens.
            _hideImmediately = immediate;
            _hideCallback = callback;
        }

        private System.Action _hideCallback;
        private bool _hideImmediately;

        private void Update()
        {
            if (_hiding)
            {
                // With the defaults, an immediate hide unloads after 0.5 s and any other hide
                // after 1 s.
                float unloadDelay = _hideImmediately ? _unloadDelayImmediate : _unloadDelay;
                if (Time.realtimeSinceStartup - _hideRequestTime > unloadDelay)
                {
                    // Cleared before the unload so that the unload and the callback each run only
                    // once per Hide.
                    _hiding = false;
                    // Unloads the scene containing this object, found by its path.
                    Globals.instance.sceneActivator.UnloadSceneDynamic(gameObject.scene.path, _hideImmediately, false, true);
                    _hideCallback?.Invoke();
                }
            }
        }
    }
}
