/*
 * Acts as the gameplay screen. While shown it unpauses time, subscribes to platform-menu and
 * input-device events, and turns off UIInput refinement; Hide reverses each of these and pauses
 * the game. Each frame, unless the debug menu is open or has just closed, UpdateScreen opens the
 * pause screen on a menu press, a controller cancel, or an open platform menu. It also opens the
 * controller-disconnected screen once input has been received and no controller counts as
 * connected. Achievement notifications are instantiated under this screen on demand.
 */
using Welbelor.Platform;
using InControl;
using RenmeVia;
using UnityEngine;

namespace Welbelor.UI
{
	public class InGameScreen : UIScreen
	{
		public UIAchievementNotification achievementNotification;

		private bool _isPlatformMenuOpen;

		private int _lastDebugMenuOpenFrame;

		private Data _screenData;

		private bool _isControllerConnected = true;
		private bool _firstInputRecieved;

		private InputDevice _currentDevice;

		private bool _isFrozen;

		public override void Show(UIData data)
		{
			base.Show(data);

			// Save-point preview images are released during play and preloaded again in Hide.
			if (UI.AssetPreloader)
			{
				UI.AssetPreloader.ClearRemainingSavePointImages();
			}

			_screenData = data as Data;
			if (PlatformManager.Initialized)
			{
				PlatformManager.Instance.OnPlatformMenuOpened += HandlePlatformMenuOpened;
			}

			// A show carrying IsInitializing waits for loading to finish before unpausing, and
			// clears the flag on that Data object so it is handled once.
			if (_screenData == null || !_screenData.IsInitializing)
			{
				UI.TimeManager.UnpauseGame(true, false);
			}
			else
			{
				if (_screenData != null)
				{
					_screenData.IsInitializing = false;
				}

				UI.TimeManager.UnpauseWhenLoaded();
			}

			_currentDevice = InputManager.ActiveDevice;
			// Hide removes these handlers, matching the subscriptions here one for one.
			InputManager.OnActiveDeviceChanged += InputManager_OnDeviceChanged;
			InputManager.OnDeviceDetached += InputManager_OnDeviceDetached;
			UIInput.DoInputRefinement = false;
		}

		private void InputManager_OnDeviceChanged(InputDevice obj)
		{
			_currentDevice = obj;
		}

		/// <summary>
		/// UpdateScreen recomputes _isControllerConnected every frame, so this flag only holds
		/// until the next update.
		/// </summary>
		private void InputManager_OnDeviceDetached(InputDevice obj)
		{
			if (obj == _currentDevice)
			{
				_isControllerConnected = false;
			}
		}

		public override void Hide()
		{
			base.Hide();
			if (UI.AssetPreloader)
			{
				UI.AssetPreloader.PreloadRemainingSavePointImages();
			}

			if (PlatformManager.Initialized)
			{
				PlatformManager.Instance.OnPlatformMenuOpened -= HandlePlatformMenuOpened;
			}

			UIInput.ResetPressedInput();
			UI.TimeManager.PauseGame(true);

			InputManager.OnActiveDeviceChanged -= InputManager_OnDeviceChanged;
			InputManager.OnDeviceDetached -= InputManager_OnDeviceDetached;
			UIInput.DoInputRefinement = true;
		}

		public void HandleAchievementUnlocked(BitCodeAchievement obj)
		{
			Object.Instantiate(achievementNotification, base.transform).SetData(obj.Type);
		}

		private void HandlePlatformMenuOpened(bool opened)
		{
			_isPlatformMenuOpen = opened;
		}

		public override void UpdateScreen()
		{
			if (CheckDebugMenu())
			{
				return;
			}

			UIInput.InputEvent inputEvent = UIInput.GetInputEvent();
			// LastInputTick stays 0 until the device has produced input, so the disconnect popup
			// stays suppressed before the player touches anything.
			if (InputManager.ActiveDevice.LastInputTick != 0)
			{
				_firstInputRecieved = true;
			}

			_isControllerConnected = InputManager.ActiveDevice.IsAttached;
			// A controller counts as connected when the last used device class was a controller,
			// even if the active device reports detached.
			if (!_isControllerConnected &&
			    PlayerInput.Actions.LastDeviceClass == InputDeviceClass.Controller)
			{
				_isControllerConnected = true;
			}

			if (_isPlatformMenuOpen)
			{
				ShowPause();
				UIInput.Consume();
			}

			// The Menu event opens pause from any device, while Cancel does so only when the menu
			// actions last came from a controller.
			if (inputEvent == UIInput.InputEvent.Menu ||
			    (inputEvent == UIInput.InputEvent.Cancel &&
			     PlayerInput.MenuActions.LastDeviceClass == InputDeviceClass.Controller))
			{
				ShowPause();
				UIInput.Consume();
			}

			if (_firstInputRecieved && !_isControllerConnected)
			{
				// Without a platform manager the popup is always allowed.
				if (PlatformManager.Instance == null || PlatformManager.Instance.GetShowControllerDisconnectPopup())
				{
					ShowControllerDisconnect();
				}
			}
		}

		/// <summary>
		/// Returns true while the cheat menu is open and on the next frame after it closes. For
		/// example, if it is last open at frame 100, frame 101 still returns true and frame 102
		/// returns false.
		/// </summary>
		private bool CheckDebugMenu()
		{
			bool result = false;
			if ((bool)Globals.instance && (bool)Globals.instance.cheatSystem &&
			    Globals.instance.cheatSystem.GetMenuSystem().isMenuOpen)
			{
				_lastDebugMenuOpenFrame = Time.frameCount;
				result = true;
			}
			else if (Time.frameCount - _lastDebugMenuOpenFrame < 2)
			{
				result = true;
			}

			return result;
		}

		private void ShowPause()
		{
			// Asset unloading is attempted only when the pause screen was actually shown.
			if (UI.ShowScreen(UIScreenType.Pause) && PlatformManager.Initialized)
			{
				PlatformManager.Instance.TryTriggerAssetUnload(MemoryFreeType.Pause);
			}
		}

		private void ShowControllerDisconnect()
		{
			UI.ShowScreen(UIScreenType.ControllerDisconnected);
		}

		public class Data : UIData
		{
			public bool IsInitializing;
		}
	}
}
