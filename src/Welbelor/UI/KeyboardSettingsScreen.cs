/*
 * Builds a keyboard rebinding menu: a back item, five action mappings and a reset item. While the
 * screen is open, keyboard bindings are the expected binding type. Bindings are saved when the
 * screen hides. The reset item asks for confirmation through the dialog screen, then restores
 * defaults and saves immediately.
 */
using InControl;
using UnityEngine;

namespace Welbelor.UI
{
	public class KeyboardSettingsScreen : UIScreen
	{
		[SerializeField]
		private UIMenuListControl _menuControl;

		public override void Show(UIData data)
		{
			base.Show(data);
			// Tells the input actions that new bindings should come from keys.
			PlayerInput.Actions.ExpectedBindingType = BindingSourceType.KeyBindingSource;
			UIMenuModel menuModel = new UIMenuModel();
			UIMenuItem backItem = new UIMenuItem("back", "menu.back", OnBackSelected);
			menuModel.Add(backItem);
			menuModel.Add(new UIKeyMappingItem("up", "actions.up", PlayerInput.Actions.Up));
			menuModel.Add(new UIKeyMappingItem("down", "actions.down", PlayerInput.Actions.Down));
			menuModel.Add(new UIKeyMappingItem("left", "actions.left", PlayerInput.Actions.Left));
			menuModel.Add(new UIKeyMappingItem("right", "actions.right", PlayerInput.Actions.Right));
			menuModel.Add(new UIKeyMappingItem("action", "actions.action", PlayerInput.Actions.Action));
			menuModel.Add(new UIMenuItem("reset", "menu.reset_to_defaults", OnResetToDefaultsSelected)
			{
				Space = 2f,
				IgnoreContentSize = true
			});
			_menuControl.SetMenu(menuModel);
			_menuControl.SetHighlightedItem(0);
			// Back is index 0, so it is highlighted first and gets back graphics when its control
			// exists.
			_menuControl.GetControl(backItem)?.ShowBackGraphics(true);
		}

		public override void UpdateScreen()
		{
			base.UpdateScreen();
			if (_menuControl.UpdateMenu())
			{
				UIInput.Consume();
			}
		}

		public override void Hide()
		{
			base.Hide();
			// Saving here covers any rebinding done in this menu, however the screen is left.
			Globals.instance.settingsManager.SaveKeyBindings(PlayerInput.Actions);
			Globals.instance.settingsManager.SaveIfModified();
		}

		private void OnBackSelected()
		{
			UI.GoBack();
		}

		private void OnResetToDefaultsSelected()
		{
			UI.ShowScreen(UIScreenType.Dialog, new DialogScreen.Data
			{
				Text = "popups.generic_confirmation",
				OnOptionSelected = delegate(bool result)
				{
					if (result)
					{
						// Reset also drops the all-buttons joystick mode, so the mode is checked
						// first and restored through the accessibility bindings afterwards.
						bool wasAllButtonsMode = PlayerInput.Actions.JoystickActionBindingMode ==
						            PlayerInputActions.JoystickActionMode.AllButtons;
						PlayerInput.Actions.Reset();
						if (wasAllButtonsMode)
						{
							PlayerInput.SetAccessibilityBindings(true);
						}

						// Saved right away instead of waiting for this screen to hide.
						Globals.instance.settingsManager.SaveKeyBindings(PlayerInput.Actions);
						Globals.instance.settingsManager.SaveIfModified();
					}
				}
			});
		}
	}
}
