/*
 * Controller settings menu, built anew on every Show. It holds an optional back item, a rumble
 * toggle with a platform-specific label key and an accessibility toggle. Each toggle reads through
 * a getter and writes through a setter. The rumble setter gives rumble feedback. The accessibility
 * setter rebinds input, saves the bindings and swaps the on and off graphics. An optional fade and
 * slide plays when the screen opens, and Hide saves any modified settings.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class ControllerSettingsScreen : UIScreen
    {
        [SerializeField] private UIMenuListControl _menuControl;
        [SerializeField] private bool _showBackButton;
        [Header("Transition")]
        [SerializeField] private CanvasGroup _visualRoot;
        [SerializeField] private TweenParams _showTweenParams;
        [Header("Rumble")]
        [SerializeField] private RumbleSettings _rumbleOnIndicatorSettings;
        [Header("Accessibility")]
        [SerializeField] private GameObject _accessibilityOnGroup;
        [SerializeField] private GameObject _accessibilityOffGroup;
        [SerializeField] private GameObject _accessibilityOnGroupPC;
        [SerializeField] private GameObject _accessibilityOffGroupPC;
        [SerializeField] private bool _testConsoleVisuals;

        private GameObject _accessibilityOnGroupInstance;
        private GameObject _accessibilityOffGroupInstance;

        public override void Show(UIData data)
        {
            base.Show(data);

            var menuData = new UIMenuModel();
            // Kept so its control can be found after SetMenu, to show the back graphics.
            UIMenuItem back = null;

            if (_showBackButton)
            {
                back = new UIMenuItem("back", "menu.back", OnBackSelected);
                menuData.Add(back);
            }

            string rumbleTextKey;
            // PS4 and PS5 share one key. Switch has its own key, and every other platform uses the
            // generic one.
            switch (Application.platform)
            {
                case RuntimePlatform.PS4:
                    rumbleTextKey = "menu.rumble_ps";
                    break;
                case RuntimePlatform.PS5:
                    rumbleTextKey = "menu.rumble_ps";
                    break;
                case RuntimePlatform.Switch:
                    rumbleTextKey = "menu.rumble_ns";
                    break;
                default:
                    rumbleTextKey = "menu.rumble";
                    break;
            }
            menuData.Add(new UIToggleItem("rumble", rumbleTextKey, OnGetRumble)
            {
                ValueSetter = SetRumble,
                ToggleOnSelect = true
            });

            menuData.Add(new UIToggleItem("accessibility", "menu.accessibility", OnGetAccessibility)
            {
                ValueSetter = SetAccessibility,
                ToggleOnSelect = true
            });

            _menuControl.SetMenu(menuData);
            // Index 0 is the back item when it is shown, and otherwise the rumble toggle.
            _menuControl.SetHighlightedItem(0);
            if (_showBackButton)
            {
                _menuControl.GetControl(back)?.ShowBackGraphics(true);
            }

            // Instances must exist before the refresh, which activates the group that matches the
            // current setting.
            InitAccessibilityGroup();
            RefreshAccessibilityVisuals(OnGetAccessibility());

            // Example: a root at anchored x 100 starts at x 80 and alpha 0, then fades in and
            // slides back to 100 over Duration. Ignoring time scale lets this play while the game
            // is paused.
            if (_showTweenParams.Active && _visualRoot != null)
            {
                RectTransform rectTransform = _visualRoot.transform as RectTransform;
                Vector2 anchor = rectTransform.anchoredPosition;
                anchor.x -= 20;
                rectTransform.anchoredPosition = anchor;

                _visualRoot.alpha = 0;
                DOTween
                    .Sequence()
                    .Append(_visualRoot.DOFade(1, _showTweenParams.Duration))
                    .Join(rectTransform.DOAnchorPosX(anchor.x + 20, _showTweenParams.Duration))
                    .SetEase(_showTweenParams.Ease)
                    .SetUpdate(ignoreTimeScale: true);
            }
        }

        public override void UpdateScreen()
        {
            base.UpdateScreen();
            // Consumes input only when the menu handled it.
            if (_menuControl.UpdateMenu())
                UIInput.Consume();
        }

        public override void Hide()
        {
            base.Hide();
            // Saves rumble changes on exit. Accessibility bindings are saved as soon as they are
            // toggled.
            Globals.instance.settingsManager.SaveIfModified();
        }

        private bool OnGetRumble()
        {
            return Globals.instance.settingsManager.GetRumble();
        }

        private void SetRumble(bool value)
        {
            Globals.instance.settingsManager.SetRumble(value);
            // Turning rumble on plays the indicator rumble as feedback, and turning it off stops
            // it.
            if (value)
                RumbleManager.Rumble(_rumbleOnIndicatorSettings, gameObject, true);
            else
                RumbleManager.StopRumble(_rumbleOnIndicatorSettings, gameObject);
        }

        private bool OnGetAccessibility()
        {
            return PlayerInput.GetAccessibility();
        }

        private void SetAccessibility(bool value)
        {
            PlayerInput.SetAccessibilityBindings(value);
            // Bindings are saved at once, separately from the settings saved in Hide.
            Globals.instance.settingsManager.SaveKeyBindings(PlayerInput.Actions);
            RefreshAccessibilityVisuals(value);
        }

        private void InitAccessibilityGroup()
        {
            // Instances are created from the PC prefabs under _visualRoot. A prefab left
            // unassigned gives no instance, and the refresh then skips it.
            if (_accessibilityOnGroupPC)
            {
                _accessibilityOnGroupInstance = Instantiate(_accessibilityOnGroupPC, _visualRoot.transform);
            }
            if (_accessibilityOffGroupPC)
            {
                _accessibilityOffGroupInstance = Instantiate(_accessibilityOffGroupPC, _visualRoot.transform);
            }
        }

        private void RefreshAccessibilityVisuals(bool value)
        {
            if (_accessibilityOnGroupInstance)
            {
                _accessibilityOnGroupInstance.SetActive(value);
            }
            if (_accessibilityOffGroupInstance)
            {
                _accessibilityOffGroupInstance.SetActive(!value);
            }
        }

        private void OnBackSelected()
        {
            UI.GoBack();
        }
    }
}
