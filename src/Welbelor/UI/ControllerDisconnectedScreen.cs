/*
 * Blocking screen for a lost controller. Each frame it treats the player as ready if the active
 * device is attached or the last device class was a controller. From that it switches the
 * reconnect group, the controller sprite and the warning text. Once ready, Cancel, Select or Menu
 * closes the screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class ControllerDisconnectedScreen : UIScreen
    {
        [SerializeField] private GameObject _reconnectGroup;

        [SerializeField] private Image _controllerImage;
        [SerializeField] private Sprite _connectedSprite;
        [SerializeField] private Sprite _disconnectedSprite;

        [SerializeField] private TextMeshProUGUI _reconnectText;

        private bool _ready;

        public override void UpdateScreen()
        {
            base.UpdateScreen();
            var input = UIInput.GetInputEvent();

            _ready = PlayerInput.MenuActions.ActiveDevice.IsAttached || PlayerInput.MenuActions.LastDeviceClass == InControl.InputDeviceClass.Controller;

            if (_reconnectGroup)
                _reconnectGroup.gameObject.SetActive(_ready);

            if (_controllerImage)
                _controllerImage.sprite = _ready ? _connectedSprite : _disconnectedSprite;

            // The text is fully visible only while not ready.
            if (_reconnectText)
                _reconnectText.alpha = _ready ? 0 : 1;

            if (_ready)
            {
                if (input == UIInput.InputEvent.Cancel || input == UIInput.InputEvent.Select || input == UIInput.InputEvent.Menu)
                    UI.GoBack();
            }

            // Input is consumed every frame whatever its kind, so screens beneath never react.
            UIInput.Consume();
        }
    }
}
