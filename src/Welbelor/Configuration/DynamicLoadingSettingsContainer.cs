using UnityEngine;

namespace Welbelor.Configuration
{
    /// <summary>
    /// The settings asset, loaded from Resources under "DynamicLoadingSettings"; without the asset
    /// the defaults apply.
    /// </summary>
    public class DynamicLoadingSettingsContainer : ScriptableObject
    {
        public DynamicLoadingSettings Settings = new DynamicLoadingSettings();

        public static DynamicLoadingSettings Load()
        {
            var container = Resources.Load<DynamicLoadingSettingsContainer>("DynamicLoadingSettings");
            if (container == null || container.Settings == null)
            {
                return new DynamicLoadingSettings();
            }
            return container.Settings;
        }
    }
}
