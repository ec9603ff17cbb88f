/*
 * Brightness screen with two optional controls. A stepped selector maps an index to a brightness
 * between _minValue and _maxValue. A progress-bar item nudges brightness by _brightnessStep per
 * input. Both write to the settings manager, selecting on either control goes back, and Hide saves
 * the settings if they changed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class BrightnessAdjustmentScreen : UIScreen
    {
        [SerializeField] private UIAudioType _onModifiedAudio;

        [SerializeField] private float _maxValue = 1;
        [SerializeField] private float _minValue = 0.2f;
        [SerializeField] private float _brightnessStep = 0.2f;
        [SerializeField, Min(1)] private int _steps;
        [SerializeField] private UIValueSelectorControl _selector;
        [SerializeField] private UIMenuProgressBarControl _progress;
        [SerializeField] private UIMenuListAudio _audio;
        private float _stepSize;
        private UIFloatItem _item;

        public override void Show(UIData data)
        {
            base.Show(data);
            if (_selector != null)
            {
                // Example: min 0, max 1 and 5 steps give a step size of 0.25. A current brightness
                // of 0.5 maps to index 2. The int cast truncates toward zero.
                _stepSize = (_maxValue - _minValue) / (_steps - 1);
                int currentIndex = (int)((Globals.instance.settingsManager.GetBrightness() - _minValue) / _stepSize);
                _selector.Initialize(_steps, currentIndex);
                _selector.OnValueUpdated += HandleSelectorUpdated;
            }

            if (_progress != null)
            {
                // The item reads the current brightness and reports adjustments to
                // OnBrightnessAdjusted.
                _item = new UIFloatItem("brightness", "menu.brightness", OnGetBrightnessNormalized, OnBrightnessAdjusted);
                _item.SetModifiedState(true);
                _progress.SetItem(_item);
                _item.OnSelected += () => UI.GoBack();
                if (_audio)
                {
                    _audio.Init();
                    _progress.HookAudio(_audio);
                }
            }
        }

        private float OnGetBrightnessNormalized()
        {
            return Globals.instance.settingsManager.GetBrightness();
        }

        private void OnBrightnessAdjusted(float value)
        {
            PlayAudio(_onModifiedAudio);
            // The result is clamped to 0 to 1, not to _minValue to _maxValue. Example: brightness
            // 0.9, value 1 and step 0.2 give 1.1, which is clamped to 1.
            var newValue = Mathf.Clamp01(OnGetBrightnessNormalized() + (value * _brightnessStep));
            Globals.instance.settingsManager.SetBrightness(newValue);
        }

        private void HandleSelectorUpdated()
        {
            // Example: index 3 with min 0 and a step size of 0.25 gives a brightness of 0.75.
            Globals.instance.settingsManager.SetBrightness(_minValue + _selector.CurrentValue * _stepSize);
        }

        public override void UpdateScreen()
        {
            base.UpdateScreen();
            var input = UIInput.GetInputEvent();
            // The item gets input first. If it handles the input, the input is consumed, except
            // for Menu, and the selector is skipped this frame.
            if (_item != null)
                if (_item.ProcessInput(input))
                {
                    if (input != UIInput.InputEvent.Menu)
                        UIInput.Consume();

                    return;
                }
            if (_selector != null)
            {
                _selector.UpdateControl();
                if (input == UIInput.InputEvent.Select)
                    UI.GoBack();
            }
        }
        
        public override void Hide()
        {
            base.Hide();
            // Saves brightness on exit. The adjustments above only set the value.
            Globals.instance.settingsManager.SaveIfModified();
        }
    }
}
