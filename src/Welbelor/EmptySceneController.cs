/*
 * Unloads unused assets when the scene starts, waits for that to finish, runs a full garbage
 * collection and then shows Ready on the label. Once Ready, and after _readyDelay seconds have
 * passed in that state, two Submit presses within _doubleClickTime reload the game from the saved
 * game state. Two Cancel presses within that time run the unload again. Every state change resets
 * _stateTime, which is what gates the input.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility;

namespace Welbelor
{
    public class EmptySceneController : MonoBehaviour
    {
        public TextMeshProUGUI _stateLabel;
        public float _doubleClickTime;
        public float _readyDelay;
        
        /// <summary>
        /// Real time of the last Submit press that did not complete a double press.
        /// </summary>
        private float _reloadPressTime = -1f;
        private float _unloadPressTime = -1f;
        private State _state;
        private float _stateTime;

        void Start()
        {
            UnloadResources();
        }

        private void UnloadResources()
        {
            SetState(State.UnloadingResources);
            AsyncOperation operation = Resources.UnloadUnusedAssets();
            StartCoroutine(WaitForResourcesAndReport(operation));
        }

        private IEnumerator WaitForResourcesAndReport(AsyncOperation operation)
        {
            yield return operation;
            // Collects, waits for finalizers, then collects again, so that objects released by
            // finalizers are reclaimed in the same pass before Ready is shown.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            SetState(State.Ready);
        }
        
        private void SetState(State state)
        {
            _state = state;
            // The label shows the enum name, for example "UnloadingResources".
            _stateLabel.text = state.ToString();
            _stateTime = 0f;
        }

        void Update()
        {
            // Unscaled time keeps the ready delay counting even when Time.timeScale is 0.
            _stateTime += Time.unscaledDeltaTime;
            // Input is read only in Ready, so presses made while unloading or loading are ignored.
            if (_state == State.Ready && _stateTime >= _readyDelay)
            {
                if (Input.GetButtonDown("Submit"))
                {
                    // Example: with _doubleClickTime 0.5, a press at 10.0 s stores 10.0, and a
                    // second press at 10.3 s gives 0.3 <= 0.5, so the game reloads.
                    if (Time.realtimeSinceStartup - _reloadPressTime <= _doubleClickTime)
                    {
                        // Leaving Ready before the reload call stops Update from handling any more
                        // presses.
                        SetState(State.LoadingGame);
                        ReloadGame();
                    }
                    else
                    {
                        _reloadPressTime = Time.realtimeSinceStartup;
                    }
                }
                else if (Input.GetButtonDown("Cancel"))
                {
                    if (Time.realtimeSinceStartup - _unloadPressTime <= _doubleClickTime)
                    {
                        // UnloadResources switches to UnloadingResources, which blocks input and
                        // restarts the ready delay once Ready returns.
                        UnloadResources();
                    }
                    else
                    {
                        _unloadPressTime = Time.realtimeSinceStartup;
                    }
                }
            }
        }

        public void ReloadGame()
        {
            LoadUtils.ReloadGame(Save.SaveSystem.Instance.GameProgressSave.savedData.gameState);
        }

        private enum State
        {
            Default,
            UnloadingResources,
            Ready,
            LoadingGame
        }
    }
}
