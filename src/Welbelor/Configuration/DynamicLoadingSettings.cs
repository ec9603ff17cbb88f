using System;

namespace Welbelor.Configuration
{
    /// <summary>
    /// Switches for scene streaming: the whole DynamicLoadingSystem, and the preloading of the
    /// scenes around other universes' warp points and carried orbs.
    /// </summary>
    [Serializable]
    public class DynamicLoadingSettings
    {
        public bool EnableDynamicLoadingSystem = true;
        public bool EnableProgressiveWorldLoading = true;
    }
}
