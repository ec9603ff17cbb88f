/*
 * Presents a radial wheel of save states up to the furthest one reached, with a progress ring
 * sized from the highest unlocked index. The highlighted state shows a preview image, percent
 * complete, moons and orbs. Choosing a state asks for confirmation through the dialog screen. On
 * yes, the screen fades to black, shows the loading screen and enters PreparingToLoad; after the
 * delay UpdateScreen reloads the game at that state. When the scene is loaded, the overlay is
 * removed and the UI history is cleared. During loading the wheel gets no input, and Hide destroys
 * the screen instead of hiding it.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utility;

namespace Welbelor.UI
{
	public class LoadStateScreen : UIScreen
	{
		[SerializeField] private UIRadialListControl _radialControl;

		[SerializeField] private UISecretMoonsControl _moonsControl;

		[SerializeField] private UIOrbsStateControl _orbsStateControl;

		[SerializeField] private string _lockedPreviewImageId;

		[SerializeField] private UIImageLoader _statePreviewLoader;

		[SerializeField] private Image _progressBar;

		[SerializeField] private Image _progressBarComplement;

		[Header("Percent label")]
		[SerializeField] private TextMeshProUGUI _percentCompleteLabel;

		[SerializeField] private Animator _arrowsAnimator;

		[SerializeField]
		[Tooltip("Set to zero to deactivate monospace")]
		private int _percentMonospaceWidth;

		[Header("Transition")]
		[SerializeField] private float _waitToLoadTime = 1f;

		[SerializeField] private float _fadeToBlackDuration = 0.2f;

		[Header("Savepoints")]
		[SerializeField] private List<CustomSaveVisuals> _savePointIcons;

		/// <summary>
		/// Indexed by the menu's highlighted index to find the state to preview or load.
		/// </summary>
		private LoadGameStateSystem.GameStates[] _allStates;

		private int _lastHighlightedIndex;

		private UIMenuModel _menu;

		private Scene _mainScene;

		/// <summary>
		/// Default means browsing; PreparingToLoad and Loading block input and skip the wheel
		/// update.
		/// </summary>
		private State _currentState;

		private float _loadStartTime;

		public override void Show(UIData data)
		{
			base.Show(data);
			PopulateMenu();
		}

		private void PopulateMenu()
		{
			_allStates = GetVisibleStates();
			Save.SaveSystem.GameProgressData savedData = Save.SaveSystem.Instance.GameProgressSave.savedData;
			_menu = new UIMenuModel();
			_menu.OnTryChangingHighlightedItem += HandleTryChangingHighlightSavePoint;
			// A save with no recorded progress still offers the intro state.
			LoadGameStateSystem.GameStates maxState = savedData.maxGameState;
			if (maxState < LoadGameStateSystem.GameStates.intro)
			{
				maxState = LoadGameStateSystem.GameStates.intro;
			}

			for (int i = 0; i < _allStates.Length; i++)
			{
				// Test states get no menu item.
				if (_allStates[i] == LoadGameStateSystem.GameStates.test)
				{
					continue;
				}

				LoadGameStateSystem.GameStates gameState = _allStates[i];
				// The states are assumed to be ordered, so everything after the first state beyond
				// the maximum is skipped. That leaves isUnlocked always true here.
				if (gameState > maxState)
				{
					break;
				}

				bool isUnlocked = gameState <= maxState;
				System.Action performAction = HandleLoadLevel;
				if (!isUnlocked)
				{
					performAction = HandleTryLoadLockedLevel;
				}

				// Without custom visuals the item has no icon; otherwise the locked or unlocked
				// sprites and prefab are chosen.
				CustomSaveVisuals customVisuals = GetCustomVisuals(gameState);
				if (customVisuals == null)
				{
					_menu.Add(new UIIconItem(gameState.ToString(), null, performAction)
					{
						Locked = !isUnlocked
					});
				}
				else
				{
					Sprite iconImage = (isUnlocked ? customVisuals.CustomIconUnlocked : customVisuals.CustomIconLocked);
					Sprite iconImageFocused =
						(isUnlocked ? customVisuals.CustomIconUnlockedFocused : customVisuals.CustomIconLockedFocused);
					UIIconItemControl customPrefab = (isUnlocked
						? customVisuals.CustomPrefabUnlocked
						: customVisuals.CustomPrefabLocked);
					_menu.Add(new UIIconItem(gameState.ToString(), iconImage, iconImageFocused, performAction)
					{
						CustomPrefab = customPrefab,
						Locked = !isUnlocked
					});
				}
			}

			// The ring gets a point for every visible state, while menu items exist only for
			// states up to the maximum.
			_radialControl.SetPointCount(_allStates.Length);
			// The current save state picks the starting highlight, and the furthest save sizes the
			// ring and decides wrap-around.
			int closestStateIndex = LoadGameStateSystem.GetClosestStateIndex(_allStates, savedData.gameState);
			int maxStateIndex = LoadGameStateSystem.GetClosestStateIndex(_allStates, savedData.maxGameState);
			SetupLockedStatesRing(maxStateIndex,
				System.Array.IndexOf(_allStates, LoadGameStateSystem.GameStates.starSeedPuzzleSolved));
			// Wrap-around is allowed only when the furthest state is the last visible one.
			_menu.AllowWrapAround = maxStateIndex == _allStates.Length - 1;
			_radialControl.SetMenu(_menu);
			_radialControl.SetHighlightedItem(closestStateIndex);
			// Stored so UpdateScreen can tell when the highlight moves.
			_lastHighlightedIndex = _radialControl.HighlightedItemIndex;
			RefreshIndicators(_allStates[closestStateIndex]);
		}

		private void SetupLockedStatesRing(int maxUnlockedStateIndex, int maxOverallStateIndex)
		{
			float gapArcSize = _radialControl.GetGapArcSize();
			// Fraction of the circle up to the first slot past the highest unlocked one, plus the
			// gap arc. For example, an angle of 90 with a 10 degree gap gives 100/360, about
			// 0.278, so the bar fills about 0.722.
			float lockedArcFrac = (_radialControl.GetAngleForIndex(maxUnlockedStateIndex + 1) + gapArcSize) / 360f;
			// The sign of the gap arc carries the wheel's direction into the fraction.
			lockedArcFrac *= Mathf.Sign(gapArcSize);
			_progressBar.transform.localRotation = Quaternion.Euler(0f, 0f, 0f - gapArcSize);
			_progressBar.fillAmount = 1f - lockedArcFrac;
			// When the slot after the highest unlocked one is starSeedPuzzleSolved, the bar
			// shrinks to a 0.007 sliver.
			if (maxUnlockedStateIndex == maxOverallStateIndex - 1)
			{
				_progressBar.fillAmount = 0.007f;
			}

			if ((bool)_progressBarComplement)
			{
				// If starSeedPuzzleSolved itself is unlocked, the index steps back one, so the
				// complement stops at that slot instead of the one after it.
				if (maxUnlockedStateIndex == maxOverallStateIndex)
				{
					maxUnlockedStateIndex--;
				}

				float complementFill = _radialControl.GetAngleForIndex(maxUnlockedStateIndex + 1) / 360f;
				complementFill *= Mathf.Sign(gapArcSize);
				_progressBarComplement.fillAmount = complementFill;
			}
		}

		private LoadGameStateSystem.GameStates[] GetVisibleStates()
		{
			return GameStatesDataContainer.Get().GetVisibleStates();
		}

		private CustomSaveVisuals GetCustomVisuals(LoadGameStateSystem.GameStates savePoint)
		{
			// The first matching entry wins; null means the default visuals are used.
			foreach (CustomSaveVisuals savePointIcon in _savePointIcons)
			{
				if (savePointIcon.State == savePoint)
				{
					return savePointIcon;
				}
			}

			return null;
		}

		public override void UpdateScreen()
		{
			base.UpdateScreen();
			switch (_currentState)
			{
				// Input is swallowed during the delay so the selection cannot change while the
				// screen fades.
				case State.PreparingToLoad:
					UIInput.Consume();
					if (Time.realtimeSinceStartup >= _loadStartTime)
					{
						_currentState = State.Loading;
						// Switches are cleared before reloading, as the end-game credits path also
						// does.
						Save.SaveSystem.Instance.GameProgressSave.savedData.ClearSwitches();
						LoadGameStateSystem.GameStates selectedState = _allStates[_menu.HighlightedItemIndex];
						UI.TimeManager.PrepareForGameReload();
						// The returned scene is polled in the Loading state.
						_mainScene = LoadUtils.ReloadGame(selectedState, false, false, true, false);
					}

					break;
				case State.Loading:
					UIInput.Consume();
					if (_mainScene.isLoaded)
					{
						// Once the scene is loaded, the black overlay is removed instantly and
						// this screen closes with the UI history cleared.
						UI.FadeOverlay(fadeIn: false, 0f);
						UI.HideScreenAndClearHistory(this);
						_currentState = State.Done;
					}

					// Returning here skips the wheel update for as long as loading lasts.
					return;
			}

			if (_radialControl.UpdateMenu())
			{
				UIInput.Consume();
			}

			// Refreshes the indicators whenever the highlight differs from the last index seen.
			if (_radialControl.HighlightedItemIndex != _lastHighlightedIndex)
			{
				LoadGameStateSystem.GameStates highlightedState = _allStates[_menu.HighlightedItemIndex];
				_lastHighlightedIndex = _menu.HighlightedItemIndex;
				if (_menu.HighlightedItem.Locked)
				{
					ShowLockedIndicators();
				}
				else
				{
					RefreshIndicators(highlightedState);
				}
			}

			UpdateArrows();
		}

		public override void Hide()
		{
			// Once a load has started, Hide destroys the screen object instead of running the base
			// hide.
			if (_currentState == State.Default)
			{
				base.Hide();
			}
			else
			{
				Object.Destroy(base.gameObject);
			}
		}

		private void UpdateArrows()
		{
			// The arrows animator receives the negated offset of the last attempted move.
			_arrowsAnimator.SetInteger("Offset", -_menu.LastAttemptedOffset);
		}

		private void HandleBackSelected()
		{
			UI.GoBack();
		}

		private void ShowLockedIndicators()
		{
			_statePreviewLoader.ClearImage();
			// Locked states show placeholders instead of state data.
			_percentCompleteLabel.text = "--";
			_orbsStateControl.HideAll();
			_moonsControl.HideMoons();
		}

		private void RefreshIndicators(LoadGameStateSystem.GameStates state)
		{
			float gameStatePercentageCompleted = GameStatesDataContainer.GetGameStatePercentageCompleted(state);
			// With a width of 0 or less the number is shown bare; a width of 30 and a value of
			// 42.5 give <mspace=30>42.5</mspace>.
			string text = ((_percentMonospaceWidth <= 0)
				? $"{gameStatePercentageCompleted}"
				: $"<mspace={_percentMonospaceWidth}>{gameStatePercentageCompleted}</mspace>");
			_percentCompleteLabel.text = text;
			_statePreviewLoader.Load(GetImageID(state));
			_moonsControl.ShowMoonsFor(state);
			_orbsStateControl.ShowOrbsFor(state);
			_orbsStateControl.ShowIndicatorsFor(state);
		}

		private string GetImageID(LoadGameStateSystem.GameStates state)
		{
			// For example, a state named intro maps to ui\intro.
			return "ui\\" + state.ToString().ToLower();
		}

		private void HandleTryChangingHighlightSavePoint(bool changed)
		{
			// The wheel sound plays on every attempt and is told whether the highlight actually
			// changed.
			if ((bool)AudioGlobals.instance)
			{
				AudioGlobals.instance.audioUI.OnLoadWheelChanged(changed);
			}

			if (changed)
			{
				LoadGameStateSystem.GameStates highlightedState = _allStates[_menu.HighlightedItemIndex];
				if (_menu.HighlightedItem.Locked)
				{
					ShowLockedIndicators();
				}
				else
				{
					RefreshIndicators(highlightedState);
				}
			}
		}

		private void HandleLoadLevel()
		{
			UI.ShowScreen(UIScreenType.Dialog, new DialogScreen.Data
			{
				Text = "popups.load_confirmation",
				AutoClose = false,
				OnOptionSelected = delegate(bool result)
				{
					if (result)
					{
						UI.AssetPreloader.PreloadLoadingScreenAssets();
						_currentState = State.PreparingToLoad;
						// The reload waits for the larger of the two durations; a 1 s wait and a
						// 0.2 s fade start it 1 s from now.
						_loadStartTime =
							Time.realtimeSinceStartup + Mathf.Max(_waitToLoadTime, _fadeToBlackDuration);
						// After the fade, the loading screen appears and GoBack closes the dialog,
						// which AutoClose false keeps open until then.
						UI.FadeOverlay(fadeIn: true, _fadeToBlackDuration, delegate
						{
							UI.ShowLoadingScreen(show: true);
							UI.GoBack();
						});
					}
					else
					{
						// Choosing no only closes the dialog, which this callback must do because
						// AutoClose is false.
						UI.GoBack();
					}
				}
			});
		}

		private void HandleTryLoadLockedLevel()
		{
		}

		private enum State
		{
			Default,
			PreparingToLoad,
			Loading,
			Done
		}

		/// <summary>
		/// Per-state icon and prefab overrides set in the inspector; GetCustomVisuals picks the
		/// first entry whose State matches.
		/// </summary>
		[System.Serializable]
		private class CustomSaveVisuals
		{
			public LoadGameStateSystem.GameStates State;

			public UIIconItemControl CustomPrefabLocked;

			public UIIconItemControl CustomPrefabUnlocked;

			public Sprite CustomIconLocked;

			public Sprite CustomIconLockedFocused;

			public Sprite CustomIconUnlocked;

			public Sprite CustomIconUnlockedFocused;
		}
	}
}
