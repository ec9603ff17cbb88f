/*
 * Lets the player step through the resolutions reported by the settings manager, applying each
 * change at once. Show fills the selector with one name per resolution index, UpdateScreen leaves
 * on Select, and Hide saves any change.
 */
using UnityEngine;
using Welbelor.Settings;

namespace Welbelor.UI
{
    public class ResolutionAdjustmentScreen : UIScreen
    {
        [SerializeField] private UIAudioType _onModifiedAudio;
        [SerializeField] private UIValueSelectorControl _selector;

        private ResolutionSettings resolutionConfig;
        private bool _refreshIndicator;

        // Show screen
        public override void Show(UIData data)
        {
            base.Show(data);

            resolutionConfig = Globals.instance.settingsManager.GetResolutionSettings();
            int resolutionCount = resolutionConfig.GetResolutionCount();
            int currentResolutionIndex = resolutionConfig.GetCurrentResolutionIndex();

            // A negative current index from the settings is shown as the first entry.
            if (currentResolutionIndex < 0)
            {
                currentResolutionIndex = 0;
            }

            _selector.Initialize(resolutionCount, currentResolutionIndex);

            // Names are filled in index order, so selector value i displays resolution i and
            // HandleValueUpdated passes that same index to SetResolution.
            string[] resolutionNames = new string[resolutionCount];
            for (int i = 0; i < resolutionCount; i++)
            {
                resolutionNames[i] = resolutionConfig.GetResolutionName(i);
            }

            _selector.SetValueTexts(
                resolutionNames
            );

            _selector.RefreshVisuals();
            // Subscribing after Initialize and RefreshVisuals means the initial setup does not
            // call HandleValueUpdated.
            _selector.OnValueUpdated += HandleValueUpdated;
        }

        // Update screen
        public override void UpdateScreen()
        {
            base.UpdateScreen();
            _selector.UpdateControl();
            if (UIInput.GetInputEvent() == UIInput.InputEvent.Select)
            {
                UI.GoBack();
            }
        }

        public override void Hide()
        {
            base.Hide();
            Globals.instance.settingsManager.SaveIfModified();
        }

        private void HandleValueUpdated()
        {
            PlayAudio(_onModifiedAudio);
            // Each value change applies the resolution at once, then forces canvas layout to
            // update before the selector redraws.
            Globals.instance.settingsManager.SetResolution(_selector.CurrentValue);
            Canvas.ForceUpdateCanvases();
            _selector.RefreshVisuals();
        }

    }
}
