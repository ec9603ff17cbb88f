/*
 * Keeps the game's menu screens on one persistent object: it instantiates screen prefabs from the
 * _screens table, tracks them in _loadedScreens, and records a history of screen types with their
 * UIData so GoBack can restore the previous screen. Each frame, unless IsBusy, it refreshes
 * UIInput, lets the topmost screen update, then turns Menu and Cancel events into a jump to the
 * in-game screen or a step back. It also fades the overlay canvas, toggles the loading screen,
 * forwards splash screen calls, swaps in a platform image set once loaded, and supplies the btn
 * localization parameter based on whether a controller is attached.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Welbelor;
using Welbelor.AssetManagement;
using Welbelor.Platform;
using I2.Loc;
using InControl;
using UnityEngine;

namespace Welbelor.UI
{
    /// <summary>
    /// Inspector entry for one screen type. With AllowMultiple false an already loaded screen of
    /// the type is reused, and Fullscreen occlusion hides every loaded screen before a new instance
    /// is shown.
    /// </summary>
    [Serializable]
    public class UIScreenItem
    {
        public UIScreenType Type;
        [InstantiateButton(RootProperty = "_uiRoot")]
        public UIScreen Prefab;
        public bool AllowMultiple;
        public UIOcclusionType OcclusionType;
    }

    /// <summary>
    /// History entry holding the screen type and the data it was shown with, reused when GoBack
    /// shows it again. None is never assigned, so it holds the default type and a null Context.
    /// </summary>
    [Serializable]
    internal struct UIHistoryItem
    {
        public UIScreenType Type;
        public UIData Context;
        public static readonly UIHistoryItem None;
    }

    public class UIManager : MonoBehaviour, ILocalizationParamsManager
    {
        [SerializeField]
        private TimeManager _timeManager = null;
        [SerializeField]
        private List<UIScreenItem> _screens = null;
        [SerializeField]
        private Transform _uiRoot = null;
        [SerializeField]
        private CanvasGroup _backgroundCanvas = null;
        [SerializeField]
        private CanvasGroup _overlayCanvas = null;
        [SerializeField]
        private LoadingScreen _loadingScreen = null;
        [SerializeField]
        private GuidReference _splashScreenRef = null;
        public GuidReference secretEndingRef = null;
                

        [SerializeField]
        private PlatformImageSet _platformImages = null;

        [SerializeField]
        private UIAssetPreloader _assetPreloader = null;

        /// <summary>
        /// Kept in show order; the last element is the topmost screen that gets UpdateScreen and
        /// input, and type lookups return the first match.
        /// </summary>
        private List<UIScreen> _loadedScreens = new List<UIScreen>();
        /// <summary>
        /// The last element is the current screen; GoBack treats a single remaining entry as the
        /// root and will not pop it.
        /// </summary>
        private List<UIHistoryItem> _historyStack = new List<UIHistoryItem>();
        private AddressablesAssetLoader<PlatformImageSet> _platformImagesLoader = null;

        // This shouldn't be in this class, but since it shares some common traits with the "busy" stuff, let's shove it in here anyway
        private StateLoaderSplashScreenArea _splashScreenLoader;
        

        /// <summary>
        /// Alpha the overlay has in the inspector, read in Awake; fade-ins end at it and fade-outs
        /// restore it when hiding.
        /// </summary>
        private float _overlayDefaultAlpha = 1f;
        /// <summary>
        /// Set only after Awake passes the duplicate check, so a duplicate destroyed there does not
        /// unload the shared preloader in OnDestroy.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// True while ShowScreen or HideScreen runs; Update skips all input while it is set.
        /// </summary>
        public bool IsBusy { get; private set; } = false;
        /// <summary>
        /// Default means none chosen: ShowScreen turns it into Show, GoBack sets GoBack, and each
        /// resets it to Default when done, so a value set beforehand by a caller lasts for one show
        /// only.
        /// </summary>
        public UITransitionType CurrentTransition { get; set; } = UITransitionType.Default;

        public PlatformImageSet PlatformImages => _platformImages;
        public bool ShowControllerGlyphs { get; private set; } = false;

        /// <summary>
        /// Blocks ShowScreen, ShowScreenAndClearHistory and GoBack; hiding screens is still
        /// allowed.
        /// </summary>
        public bool IsLocked { get; set; } = false;

        public UIAssetPreloader AssetPreloader => _assetPreloader;

        public TimeManager TimeManager => _timeManager;

        private void Awake()
        {
            // A second manager destroys its own object and returns before registering anything, so
            // the first one stays in Globals.uiManager.
            if (Globals.uiManager != null)
            {
                Destroy(gameObject);
                return;
            }

            
            Globals.uiManager = this;   
            // Registers as a parameter source once and re-localizes everything, so texts using the
            // btn parameter resolve through GetParameterValue.
            if (!LocalizationManager.ParamManagers.Contains(this))
            {
                LocalizationManager.ParamManagers.Add(this);
                LocalizationManager.LocalizeAll(true);
            }

            if (_overlayCanvas != null)
            {
                _overlayDefaultAlpha = _overlayCanvas.alpha;
            }
            
            DontDestroyOnLoad(this);
            LoadPlatformImages();
            if (SceneLoader.IsAutoLoadEnabled)
            {
                ShowLoadingScreen(true);
            }


            // Device changes re-evaluate controller glyphs; OnDestroy removes these handlers.
            InputManager.OnDeviceAttached += OnAttachedDevicesChanged;
            InputManager.OnDeviceDetached += OnAttachedDevicesChanged;
            _isInitialized = true;
        }

        private void Start()
        {
            if (_assetPreloader)
            {
                _assetPreloader.PreloadSavePointImagesInBuffer();
            }
        }

        void OnDestroy()
        {
            InputManager.OnDeviceAttached -= OnAttachedDevicesChanged;
            InputManager.OnDeviceDetached -= OnAttachedDevicesChanged;
            if (_assetPreloader && _isInitialized)
            {
                _assetPreloader.UnloadAll();
            }
        }


        /// <summary>
        /// Drops the cached splash loader so TryFetchSplashScreenLoader looks it up again from the
        /// reference.
        /// </summary>
        public void HandlePreGameReload()
        {
            _splashScreenLoader = null;
        }

        public void HandlePostGameReload()
        {
            _splashScreenRef.RevalidateCachedReference();
        }

        /// <summary>
        /// Skipped when the platform layer is not initialized or reports no set id; the inspector's
        /// _platformImages is then kept, as it also is when loading fails.
        /// </summary>
        private void LoadPlatformImages()
        {
            if (!PlatformManager.Initialized)
            {
                return;
            }

            string setId = PlatformManager.Instance.GetImageSetId();
            if (!string.IsNullOrEmpty(setId))
            {
                _platformImagesLoader = new AddressablesAssetLoader<PlatformImageSet>();
                _platformImagesLoader.OnSuccess += HandlePlatformImagesLoaded;
                _platformImagesLoader.OnFailure += HandlePlatformImagesFailed;
                _platformImagesLoader.LoadAsset(setId);
            }
        }

        private void HandlePlatformImagesFailed()
        {
        }

        private void HandlePlatformImagesLoaded(PlatformImageSet imageSet)
        {
            _platformImages = imageSet;
        }
        
        private void OnAttachedDevicesChanged(InputDevice device)
        {
            CheckForConnectedController();
            LocalizationManager.LocalizeAll();
        }

        /// <summary>
        /// Glyphs are shown when any attached device is of the Controller class.
        /// </summary>
        private void CheckForConnectedController()
        {
            bool showGlyphs = false;
            foreach (InputDevice device in InputManager.Devices)
            {
                if (device.IsAttached && device.DeviceClass == InputDeviceClass.Controller)
                {
                    showGlyphs = true;
                }
            }
            ShowControllerGlyphs = showGlyphs;
        }

        private void Update()
        {
            if (IsBusy)
            {
                return;
            }

            // Input is refreshed once per frame before the screen updates; the event is read after
            // UpdateScreen, so a screen that calls UIInput.Consume there keeps it from reaching
            // the checks below.
            UIInput.UpdateInputState();

            UIScreen topScreen = GetTopmostScreen();
            
            if (!ReferenceEquals(topScreen, null))
            {
                topScreen.UpdateScreen();
            }

            // handle input
            UIInput.InputEvent uiEvent = UIInput.GetInputEvent();
            // Menu pressed on any screen other than the in-game one, while the splash screen is
            // hidden, replaces the whole stack with the in-game screen.
            if (topScreen != null && topScreen.Type != UIScreenType.InGameScreen && uiEvent == UIInput.InputEvent.Menu && !IsSplashScreenVisible())
            {
                // show just the in game screen directly
                ShowScreenAndClearHistory(UIScreenType.InGameScreen);
                return;
            }

            // At the root of the history GoBack does nothing.
            if (uiEvent == UIInput.InputEvent.Cancel)
            {
               GoBack();
            }
        }

        /// <summary>
        /// History is cleared before showing, so the new screen becomes the only history entry; if
        /// the type has no config entry, screens and history simply stay cleared.
        /// </summary>
        public void ShowScreenAndClearHistory(UIScreenType type, UIData screenData = null, Action<UIScreen> onShown = null)
        {
            if (IsLocked)
            {
                return;
            }
            _historyStack.Clear();
            HideAll();
            ShowScreen(type, screenData, onShown);
        }

        /// <summary>
        /// Returns false when locked or when _screens has no entry for the type. The history entry
        /// is pushed even when an existing screen is reused, and onShown receives whichever screen
        /// ShowScreenInternal returns.
        /// </summary>
        public bool ShowScreen(UIScreenType type, UIData screenData = null, Action<UIScreen> onShown = null, bool addToHistory = true)
        {
            if (IsLocked)
            {
                return false;
            }

            IsBusy = true;
            if (CurrentTransition == UITransitionType.Default)
            {
                CurrentTransition = UITransitionType.Show;
            }
            UIScreenItem screenItem = GetScreenItem(type);

            if (screenItem == null)
            {
                IsBusy = false;
                return false;
            }

            if (addToHistory)
            {
                _historyStack.Add(new UIHistoryItem{ Type = type, Context = screenData});
            }
            UIScreen loadedScreen = ShowScreenInternal(type, screenItem, screenData);
            if (onShown != null)
            {
                onShown(loadedScreen);
            }

            IsBusy = false;
            CurrentTransition = UITransitionType.Default;
            return true;
        }

        /// <summary>
        /// Caches the first component found; while none is found, every splash call retries the
        /// lookup.
        /// </summary>
        private void TryFetchSplashScreenLoader()
        {
            if (_splashScreenLoader != null)
            {
                return;
            }
            if (_splashScreenRef.gameObject != null)
            {
                _splashScreenLoader = _splashScreenRef.gameObject.GetComponentNoAlloc<StateLoaderSplashScreenArea>();
            }
        }
        public bool IsSplashScreenVisible()
        {
            TryFetchSplashScreenLoader();
            return _splashScreenLoader != null && _splashScreenLoader.IsVisible;
        }
        
        public void PrepareHideSplashScreen()
        {
            TryFetchSplashScreenLoader();
            if (_splashScreenLoader != null)
            {
                _splashScreenLoader.PrepareForHiding();
            }
        }

        public void HideSplashScene(bool immediate, Action onHidden = null)
        {
            TryFetchSplashScreenLoader();
            if (_splashScreenLoader != null)
            {
                _splashScreenLoader.Hide(immediate, onHidden);
            }
        }

        /// <summary>
        /// Hides the first loaded screen of the type and leaves the history alone; onHidden is
        /// still called when no such screen is loaded.
        /// </summary>
        public void HideScreen(UIScreenType type, Action onHidden = null)
        {
            IsBusy = true;
            UIScreen screen = GetLoadedScreen(type);
            if (screen == null)
            {
                if (onHidden != null)
                {
                    onHidden();
                }
                IsBusy = false;
                return;
            }

            HideScreenInternal(screen, onHidden);
        }

        /// <summary>
        /// History is cleared even when the screen is not loaded, and IsLocked is not checked.
        /// </summary>
        public void HideScreenAndClearHistory(UIScreen screen)
        {
            _historyStack.Clear();
            if (!_loadedScreens.Contains(screen))
            {
                return;
            }
            HideScreenInternal(screen);
        }

        /// <summary>
        /// With history [Main, Options] where Options hid Main on show, Options is popped and
        /// hidden, the list is empty, and Main is shown again with its saved data without a new
        /// history push. If Main stayed loaded under Options, it gets UpdateContext(null) instead.
        /// onDone runs inside HideScreen, before any re-show.
        /// </summary>
        public void GoBack(Action onDone = null)
        {
            if (IsLocked)
            {
                return;
            }
            if (_historyStack.Count == 1)
            {
                if (onDone != null)
                {
                    onDone();
                }
                return;
            }

            CurrentTransition = UITransitionType.GoBack;
            UIHistoryItem item = PopScreenFromHistory();
            HideScreen(item.Type, onDone);
            if (_loadedScreens.Count == 0 && _historyStack.Count > 0)
            {
                item = _historyStack[_historyStack.Count - 1];
                ShowScreen(item.Type, item.Context, null, false);
            }
            else
            {
                foreach (UIScreen screen in _loadedScreens)
                {
                    screen.UpdateContext(null);
                }
            }
            CurrentTransition = UITransitionType.Default;
        }

        private UIHistoryItem PopScreenFromHistory()
        {
            if (_historyStack.Count == 0)
            {
                return UIHistoryItem.None;
            }
            UIHistoryItem item = _historyStack[_historyStack.Count - 1];
            _historyStack.RemoveAt(_historyStack.Count - 1);
            return item;
        }

        /// <summary>
        /// A reused screen only gets UpdateContext: it is not moved to the top of _loadedScreens
        /// and Show is not called again. New instances are placed under _uiRoot and initialized
        /// before Show runs.
        /// </summary>
        private UIScreen ShowScreenInternal(UIScreenType type, UIScreenItem screenItem, UIData screenData = null)
        {
            if (!screenItem.AllowMultiple)
            {
                // if there's already one of this type loaded, and can't have multiple instances: just show it
                UIScreen foundScreen = GetLoadedScreen(type);
                if (foundScreen != null)
                {
                    foundScreen.UpdateContext(screenData);
                    return foundScreen;
                }   
            }

            if (screenItem.OcclusionType == UIOcclusionType.Fullscreen)
            {
                HideAll();
            }
            UIScreen loadedScreen = Instantiate(screenItem.Prefab, _uiRoot);
            loadedScreen.Initialize(this);
            _loadedScreens.Add(loadedScreen);
            loadedScreen.Show(screenData);
            
            return loadedScreen;
        }

        public bool IsShowingScreen(UIScreenType type)
        {
            return GetLoadedScreen(type) != null;
        }

        public UIScreen GetTopmostScreen()
        {
            if (_loadedScreens.Count == 0)
            {
                return null;
            }
            return _loadedScreens[_loadedScreens.Count - 1];
        }

        /// <summary>
        /// Tweens run on unscaled time through SetUpdate(true), so fades still play while the time
        /// scale is zero. An instant fade-in activates the overlay at its current alpha; a timed
        /// fade-out restores the default alpha as it deactivates, so the next fade starts from a
        /// known value; an already inactive overlay only gets onDone.
        /// </summary>
        public void FadeOverlay(bool fadeIn, float fadeTime, TweenCallback onDone = null)
        {
            if (fadeIn)
            {
                _overlayCanvas.gameObject.SetActive(true);
                if (fadeTime > 0f)
                {
                    _overlayCanvas.alpha = 0f;
                    _overlayCanvas.DOFade(_overlayDefaultAlpha, fadeTime).SetUpdate(true).OnComplete(onDone);
                }
                else
                {
                    if (onDone != null)
                    {
                        onDone();
                    }
                }
            }
            else
            {
                if (!_overlayCanvas.gameObject.activeInHierarchy)
                {
                    if (onDone != null)
                    {
                        onDone();
                    }
                    return;
                }
                
                if (fadeTime > 0f)
                {
                    _overlayCanvas.DOFade(0f, fadeTime).SetUpdate(true).OnComplete(() =>
                    {
                        _overlayCanvas.alpha = _overlayDefaultAlpha;
                        _overlayCanvas.gameObject.SetActive(false);
                        if (onDone != null)
                        {
                            onDone();
                        }
                    });
                }
                else
                {
                    _overlayCanvas.gameObject.SetActive(false);
                    if (onDone != null)
                    {
                        onDone();
                    }
                }
            }
        }

        public void ShowLoadingScreen(bool show)
        {
            _loadingScreen.gameObject.SetActive(show);
        }

        /// <summary>
        /// Hides every loaded screen but leaves the history untouched.
        /// </summary>
        private void HideAll()
        {
            foreach (UIScreen screen in _loadedScreens)
            {
                screen.Hide();
            }
            _loadedScreens.Clear();
        }

        /// <summary>
        /// Clears the IsBusy flag that HideScreen set.
        /// </summary>
        private void HideScreenInternal(UIScreen loadedScreen, Action onHidden = null)
        {
            loadedScreen.Hide();
            _loadedScreens.Remove(loadedScreen);
            if (onHidden != null)
            {
                onHidden();
            }
            IsBusy = false;
        }

        private UIScreenItem GetScreenItem(UIScreenType type)
        {
            UIScreenItem screenItem = null;
            foreach (UIScreenItem screen in _screens)
            {
                if (screen.Type == type)
                {
                    screenItem = screen;
                    break;
                }
            }
            return screenItem;
        }

        private UIScreen GetLoadedScreen(UIScreenType type)
        {
            foreach (UIScreen screen in _loadedScreens)
            {
                if (screen.Type == type)
                {
                    return screen;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the data of the first history entry of the type, counting from the bottom; the
        /// entry is a struct copy, so it must be written back into the list. Does nothing when the
        /// type is not in the history.
        /// </summary>
        public void AddContext(UIScreenType type, UIData data)
        {
            for (int i = 0; i < _historyStack.Count; ++i)
            {
                UIHistoryItem item = _historyStack[i];
                if (item.Type == type)
                {
                    item.Context = data;
                    _historyStack[i] = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Matches btn case-insensitively and re-checks controllers on each call, returning the
        /// sprite tag when a controller is attached and the translation of the keys.space term
        /// otherwise; any other parameter gets null.
        /// </summary>
        public string GetParameterValue(string Param)
        {
            if (Param.ToLower() == "btn")
            {
                CheckForConnectedController();
                if (ShowControllerGlyphs)
                {
                    return "<sprite=4>";
                }
                else
                {
                    return LocalizationManager.GetTermTranslation("keys.space");
                }
            }
            return null;
        }
    }
}
