/*
 * Shows a scrolling credits panel. Show starts an asynchronous load of the credits prefab and
 * falls back to a serialized prefab if the load fails. The loaded instance then drives a state
 * machine that UpdateScreen ticks: FadeIn, Scroll, WaitAtEnd, FadeOut. Each state is timed by
 * _stateTime in unscaled time, and the content moves up toward a target computed once after the
 * load. When the fade-out ends, ShowNextScreen plays a secret ending, reloads the game for
 * end-game credits, or returns to the previous screen. End-game credits skip the base Show and
 * swallow all UI input while they run.
 */
using DG.Tweening;
using Welbelor.AssetManagement;
using UnityEngine;
using UnityEngine.UI;
using Utility;

namespace Welbelor.UI
{
	public class CreditsScreen : UIScreen
	{
		[Header("Scroll")]
		[SerializeField] private float _scrollingSpeed = 10f;

		[SerializeField]
		[Tooltip("Scroll duration in seconds")]
		private float _scrollTotalDuration = 73;

		[SerializeField] private float _waitAtEndDuration = 2f;

		[Header("Fade")]
		[SerializeField] private float _fadeInDuration = 0.5f;

		[SerializeField] private float _fadeOutDuration = 0.5f;

		[SerializeField] private GameObject _fallbackCreditsPrefab;

		[SerializeField] private AnimationCurve _fadeInCurve;

		[SerializeField] private AnimationCurve _fadeOutCurve;

		/// <summary>
		/// Starts at Default, which UpdateState ignores, so nothing moves until the load callback
		/// switches to FadeIn.
		/// </summary>
		private State _currentState;

		private float _stateTime;

		private Data _screenData;

		/// <summary>
		/// Anchored Y at which scrolling stops; UpdateScroll moves toward it and the Scroll state
		/// ends on reaching it.
		/// </summary>
		private float _targetY;

		private float _loadStartTime;

		/// <summary>
		/// Multiplier on unscaled delta time; only the cheat speed-up in UpdateScreen raises it
		/// above 1.
		/// </summary>
		private float _localTimeScale = 1f;

		private AddressablesAssetLoader<GameObject> _loader;

		private CanvasGroup _contentCanvas;

		private RectTransform _scrollRect;


		public override void Show(UIData data)
		{
			_loader = new AddressablesAssetLoader<GameObject>();
			_loader.OnSuccess += OnCreditsPrefabLoaded;
			_loader.OnFailure += delegate
			{
				OnCreditsPrefabLoaded(_fallbackCreditsPrefab);
			};

			// Recorded before loading so CalculateTarget can subtract the load time from the
			// scroll budget.
			_loadStartTime = Time.realtimeSinceStartup;

			_loader.LoadAsset(GetPrefabAddress());

			// Data may be null or of another type; a default Data then treats the screen as
			// ordinary, non end-game credits.
			_screenData = data as Data;
			if (_screenData == null)
			{
				_screenData = new Data();
			}

			// Only ordinary credits call base Show. End-game credits instead reset the exit audio
			// and preload loading-screen assets for the reload that ShowNextScreen triggers.
			if (!_screenData.IsEndGame)
			{
				base.Show(data);

				if (UI.IsSplashScreenVisible())
				{
					PlayAudio(UIAudioType.CreditsStart);
				}
			}
			else
			{
				OnExitAudio = UIAudioType.Default;
				UI.AssetPreloader.PreloadLoadingScreenAssets();
			}
		}

		private void OnDestroy()
		{
			_loader?.Clear();
		}

		public override void Hide()
		{
			base.Hide();
			_loader?.Clear();
			if (!_screenData.IsEndGame && UI.IsSplashScreenVisible())
			{
				PlayAudio(UIAudioType.CreditsStop);
			}
		}

		private void OnCreditsPrefabLoaded(GameObject obj)
		{
			// The instance is parented under this screen. Its root serves as both the
			// RectTransform that scrolls and the CanvasGroup that fades.
			GameObject creditsObject = Object.Instantiate(obj, base.transform);
			if (!creditsObject.activeInHierarchy)
			{
				creditsObject.SetActive(true);
			}

			_scrollRect = creditsObject.transform as RectTransform;
			_contentCanvas = creditsObject.GetComponent<CanvasGroup>();
			CalculateTarget();
			ChangeState(State.FadeIn);
		}

		private void CalculateTarget()
		{
			// Forces a layout pass so rect.height reflects the full credits content before it is
			// measured.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect);
			CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();
			// Example: content 5000 tall with a reference height of 1080 gives a target of 3920.
			_targetY = _scrollRect.rect.height - canvasScaler.referenceResolution.y;
			float loadDuration = Time.realtimeSinceStartup - _loadStartTime;
			// Loading time comes out of the scroll budget. With 73 s total and 3 s of loading, 70
			// s remain, so a 5000-tall panel scrolls at about 71.4 units per second.
			float scrollDuration = _scrollTotalDuration - loadDuration;
			_scrollingSpeed = _scrollRect.rect.height / scrollDuration;
		}

		public override void UpdateScreen()
		{
			base.UpdateScreen();
			// With cheats enabled, holding Accelerate without left Shift runs the credits five
			// times faster.
			if (Cheat.cheatsEnabled)
			{
				if (PlayerInput.Actions.Accelerate != null && PlayerInput.Actions.Accelerate.IsPressed && !Input.GetKey(KeyCode.LeftShift))
				{
					_localTimeScale = 5f;
				}
				else
				{
					_localTimeScale = 1f;
				}
			}

			// Unscaled time keeps the credits moving while game time is paused.
			float deltaTime = Time.unscaledDeltaTime * _localTimeScale;
			_stateTime += deltaTime;
			UpdateState(_currentState, deltaTime);
			if (_screenData.IsEndGame)
			{
				UIInput.Consume();
			}
		}

		private void ChangeState(State state)
		{
			_stateTime = 0f;
			_currentState = state;
			// Alpha is zeroed on entering FadeIn so the content does not appear at full opacity
			// before the first fade frame.
			if (state == State.FadeIn)
			{
				_contentCanvas.alpha = 0f;
			}
		}

		private void UpdateState(State state, float dt)
		{
			switch (state)
			{
				case State.FadeIn:
					_contentCanvas.alpha = _fadeInCurve.Evaluate(_stateTime / _fadeInDuration);
					if (_stateTime >= _fadeInDuration)
					{
						ChangeState(State.Scroll);
					}

					// Scrolling already runs during the fade-in, so motion starts as soon as the
					// content appears.
					UpdateScroll(dt);
					break;
				case State.Scroll:
					// MoveTowards lands exactly on _targetY, so this comparison ends the scroll on
					// the frame the target is reached.
					if (Mathf.Approximately(UpdateScroll(dt), _targetY))
					{
						ChangeState(State.WaitAtEnd);
					}

					break;
				case State.WaitAtEnd:
					if (_stateTime >= _waitAtEndDuration)
					{
						ChangeState(State.FadeOut);
					}

					break;
				case State.FadeOut:
					// The curve value is inverted, so a curve rising from 0 to 1 takes alpha from
					// 1 down to 0.
					_contentCanvas.alpha = 1f - _fadeOutCurve.Evaluate(_stateTime / _fadeOutDuration);
					if (_stateTime >= _fadeOutDuration)
					{
						ShowNextScreen();
						// Default stops the state machine, so ShowNextScreen runs once.
						ChangeState(State.Default);
					}

					break;
			}
		}

		private float UpdateScroll(float dt)
		{
			Vector2 anchoredPosition = _scrollRect.anchoredPosition;
			// MoveTowards never overshoots and moves at most speed times dt per frame; at 71.4
			// units/s and 0.016 s that is about 1.14 units.
			anchoredPosition.y = Mathf.MoveTowards(_scrollRect.anchoredPosition.y, _targetY, _scrollingSpeed * dt);
			_scrollRect.anchoredPosition = anchoredPosition;
			return anchoredPosition.y;
		}

		private void ShowNextScreen()
		{
			// A secret-ending loader in the scene takes over: it plays the ending, this screen
			// closes, and the UI manager is locked, bypassing the end-game reload below.
			UI.secretEndingRef.RevalidateCachedReference();
			if ((bool)UI.secretEndingRef.gameObject)
			{
				StateLoader_Space_SecretEnding secretEnding = UI.secretEndingRef.gameObject
					.GetComponent<StateLoader_Space_SecretEnding>();
				if ((bool)secretEnding)
				{
					secretEnding.PlayEnding();
					UI.GoBack();
					Globals.uiManager.IsLocked = true;
					return;
				}
			}

			if (_screenData.IsEndGame)
			{
				// End-game credits clear the saved switches and reload the game at the intro state
				// before this screen goes back.
				Save.SaveSystem.Instance.GameProgressSave.savedData.ClearSwitches();
				LoadUtils.ReloadGame(LoadGameStateSystem.GameStates.intro);
			}

			UI.GoBack();
		}

		private string GetPrefabAddress()
		{
			return "credits_win";
		}

		public class Data : UIData
		{
			/// <summary>
			/// Set for credits shown at game end; these bypass base Show, consume input every
			/// frame, and reload the game afterwards.
			/// </summary>
			public bool IsEndGame;
		}

		private enum State
		{
			Default,
			FadeIn,
			Scroll,
			WaitAtEnd,
			FadeOut
		}
	}
}
