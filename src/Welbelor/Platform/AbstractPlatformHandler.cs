/*
 * Defines the base class for each platform back end. PlatformManager builds one handler, calls
 * Initialize on it, forwards per-frame Update and sends saves, achievements, language, light bar,
 * rumble and screen-size queries to it. Every virtual member has a neutral default: no cloud data,
 * no light bar, full rumble and unchanged sizes. A derived handler therefore overrides only what
 * its platform supports, and Initialize is the only member it must write.
 */
namespace Welbelor.Platform
{
    using Welbelor.Save;
    using System;
    using RenmeVia;
    using UnityEngine;
    using UnityEngine.AddressableAssets;

    public abstract class AbstractPlatformHandler
    {
        protected PlatformManager Manager { get; private set; }

        public virtual bool SwapConfirmButton => false;

        public virtual bool SupportsLightBar => false;
        
        public virtual bool ShowControllerDisconnectPopup => true;

        /// <summary>
        /// Whether or not the platform is ready. Properties are not guaranteed until this is true.
        /// </summary>
        public bool Ready { get; private set; } = false;
        
        public virtual string ImageSetId => null;

        public virtual float RumbleIntensity => 1;

        public virtual MemorySentinel MemorySentinel => null;

        public AbstractPlatformHandler(PlatformManager manager)
        {
            Manager = manager;
        }

        public virtual void Update()
        {

        }

        public virtual void TriggerCloudSave(string identifier, byte[] data, Action<string> onDone)
        {
        }

        /// <summary>
        /// Null means there is no cloud data. The cloud-backed save handlers pass that null on as a
        /// missing save.
        /// </summary>
        public virtual byte[] LoadSaveFromCloud(string identifier)
        {
            return null;
        }

        public virtual void TriggerAchievementUnlock(BitCodeAchievement achievement)
        {
        }

        public virtual void ResumeGameState(LoadGameStateSystem.GameStates gameState)
        {
        }

        public virtual void LoadOrInitialiseLanguage()
        {
        }

        protected virtual void AdditionalPlatformSetup()
        {
        }

        public virtual void ChangeLightBarColor(Color32 color32)
        {
        }

        public virtual Unity.Mathematics.int2 GetBaseBufferSize(Unity.Mathematics.int2 baseSize)
        {
            return baseSize;
        }

        /// <summary>
        /// Defaults to the base buffer size, so a handler that overrides only GetBaseBufferSize
        /// changes both results.
        /// </summary>
        public virtual Unity.Mathematics.int2 GetViewportSize(Unity.Mathematics.int2 baseSize)
        {
            return GetBaseBufferSize(baseSize);
        }

        /// <summary>
        /// Wraps Addressables initialisation as a Task so a derived handler can await it inside its
        /// own setup.
        /// </summary>
        protected virtual System.Threading.Tasks.Task InitAssetManager()
        {
            return Addressables.InitializeAsync().Task;
        }

        protected virtual void OnPlatformMenuOpened(bool opened)
        {
            // Sends a platform menu open or close to the manager, which raises its
            // OnPlatformMenuOpened event for listeners.
            Manager.PlatformMenuOpened(opened);
        }

        public abstract void Initialize(Action onDone);

        protected void Log(string message)
        {
        }

        protected void Log(Exception exception)
        {
        }

        protected void LogError(string message)
        {
        }

        protected void AssertFormat(bool condition, string format, params object[] args)
        {
        }

        public virtual string GetUserIdForDisplay()
        {
            return string.Empty;
        }

        public virtual string GetUserIdSuffixForDisplay()
        {
            return string.Empty;
        }
    }
}
