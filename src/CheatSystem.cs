/*
 * Drives an in-game debug overlay. Awake builds a text terminal, a debug menu holding the
 * diagnostic views, the audio modes and a popup handler, then sets up the mode graph. Each frame
 * Update reads input, may switch the current IMode, lets it update and draw, renders the menu when
 * it is open, shows or hides the terminal and prints the watermark. Modes are linked into cycles
 * through their next property, and SetCheatSystemMode is the single switch point: it exits the old
 * mode before entering the new one.
 */
using InControl;
using System;
using TMPro;
using UnityEngine;

public class CheatSystem : UniverseBehaviour
{
    /// <summary>
    /// Describes one cheat target: either a behaviour assigned directly, or one found by component
    /// type name on a GameObject reached through a GUID reference. Cheat is a struct, so the values
    /// cached by GetReference and GetCheatObjectName persist only in the instance they were called
    /// on; a local copy, such as the one in RuntimeInfo, caches into the copy.
    /// </summary>
    [Serializable]
    public struct Cheat
    {
        public MonoBehaviour behaviour;
        public GuidReference reference;
        public string typeName;
        public string[] methods;
        public bool isGlobal;

        private MonoBehaviour behaviourReference;
        private string cheatObjectName;

        public MonoBehaviour GetReference()
        {
            // The direct behaviour field wins over the GUID reference. A failed lookup leaves the
            // cache null, so later calls retry it.
            if (this.behaviourReference == null)
            {
                if (this.behaviour != null)
                {
                    this.behaviourReference = this.behaviour;
                }
                else if (this.reference.gameObject != null)
                {
                    // The component is looked up by its type name string; if it is not a
                    // MonoBehaviour, the cast yields null.
                    this.behaviourReference = (this.reference.gameObject.GetComponent(typeName) as MonoBehaviour);
                }
            }
            return behaviourReference;
        }

        public string GetCheatObjectName()
        {
            // Builds "ObjectName:TypeName", e.g. "Door:Lever". The "[null]" fallback is cached
            // too, so a reference that resolves later will not change the name.
            if (this.cheatObjectName == null)
            {
                var behaviour = GetReference();
                if (behaviour)
                {
                    var type = behaviour.GetType();
                    this.cheatObjectName = behaviour.gameObject.name + ":" + type.Name;
                }
                else
                {
                    this.cheatObjectName = "[null]";
                }
            }
            return this.cheatObjectName;
        }
    }

    private enum CheatInputEvent
    {
        None,
        ToggleGeneralMenu,
        ToggleAudioMenu,
    }

    const System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod;
    private string password = "sylte";

    public Cheat[] cheats;

    public string debugFontPath = "Debug/hires";
    public Font font;
    public Material debugTextMaterial;

    //UI managers
    DebugMap debugMap_;
    DebugViewDebugMap debugViewDebugMap;
    ModeDebugMenu modeDebugMenu;
    ModeBlank modeBlank;
    ModeStatusLine modeStatusLine;
    ModeSystemInfo modeSystemInfo;
    ModeAudio modeAudio;
    ModeAudioSources modeAudioSources;
    Terminal terminal;
    DebugMenuSystem debugMenuSystem;
    PopupHandler popupHandler_;

    const string helpText = "F11, Down/Up, Enter, Backspace/Esc  --  LB+RB+Start, D-Pad, (A), (B)";

    public DebugMap debugMap { get { return debugMap_; } }
    public PopupHandler popupHandler { get { return popupHandler_; } }
    public bool watermarkEnabled { get { return useWatermark; } }

    /// <summary>
    /// Static, so one recorder outlives any single CheatSystem; Awake creates it only if none
    /// exists yet.
    /// </summary>
    public static CocoonMetricsRecorder metricsRecorder;

    bool cheatsEnabled = false;
    int passwordCounter = 0;
    bool cheatButtonsDown = false;

    static int frameMenuDown = -1;
    static int frameMenuUp = -1;
    static int frameMenuLeft = -1;
    static int frameMenuRight = -1;
    const int keyRepeatDelay = 15;
    const int keyRepeatRate = 4;

    /// <summary>
    /// modeCurrent can hold null after a switch to a null mode until the next Update replaces it
    /// with modeDefault.
    /// </summary>
    IMode modeCurrent = null;
    IMode modeDefault = null;

    void Awake()
    {
        mstr = new MutableString(4096);
        // Puts global cheats before non-global ones. Array.Sort is not stable, so the order inside
        // each group can change.
        Array.Sort(cheats, (a, b) => { return a.isGlobal == b.isGlobal ? 0 : (a.isGlobal ? -1 : 1); });
        if (metricsRecorder == null)
        {
            metricsRecorder = new CocoonMetricsRecorder(Globals.instance.buildInfo, Globals.instance.GetInfoStringShort());
        }

        BitmapFontProperties properties = new BitmapFontProperties(64, 133, 16, 6, 32);

        terminal = new Terminal(debugTextMaterial, properties, 200, 62);
        terminal.SetDimensions(new Vector2(0.05f, 0.05f), new Vector2(0.9f, 0.9f));

        debugMenuSystem = new DebugMenuSystem(helpText);
        debugMenuSystem.SetTerminal(terminal);
        debugMenuSystem.SetDefaultView(new DebugViewBasicInfo());
        debugMenuSystem.Add(new DebugViewGameState());
        debugMenuSystem.Add(new DebugViewOptions(Globals.instance.config));
        debugMenuSystem.Add(new DebugViewParticles());
        debugMenuSystem.Add(new DebugViewAnimators());
        debugMenuSystem.Add(new DebugViewRenderers());
        debugMenuSystem.Add(new DebugViewRenderPipeline());
        debugMenuSystem.Add(new DebugViewAddressables());
        debugMenuSystem.Add(new DebugViewCheats(cheats));
        // The map view starts with this component's own map plus the UniverseDebug map;
        // AddDebugMap appends more maps later.
        debugMap_ = new DebugMap("CheatSystem Internal", true);
        debugViewDebugMap = new DebugViewDebugMap();
        debugViewDebugMap.AddDebugMap(debugMap_);
        debugViewDebugMap.AddDebugMap(UniverseDebug.GetDebugMap());
        debugMenuSystem.Add(debugViewDebugMap);
        debugMenuSystem.Add(new DebugViewDynamicLoading());
        debugMenuSystem.Add(new DebugViewMetrics(metricsRecorder));
        debugMenuSystem.FinishViews();

        modeAudio = new ModeAudio();
        modeAudioSources = new ModeAudioSources();
        // The audio modes form a chain: modeAudio, then modeAudioSources, then null. Stepping past
        // the end lands on null, which Update turns into modeDefault.
        modeAudio.next = modeAudioSources;
        modeAudioSources.next = null;

        popupHandler_ = new PopupHandler(terminal);

        // Leaves modeBlank, with no next, as the default. modeDebugMenu, modeStatusLine and
        // modeSystemInfo stay null under this setup.
        SetNoCheatsBuild();
    }

    void OnEnable()
    {
        // Awake has already chosen modeDefault, so enabling starts from the current default and
        // runs its EnterMode.
        SetCheatSystemMode(modeDefault);
    }

    public void DisableWatermark()
    {
        this.useWatermark = false;
        this.watermarkPosX = -1;
        this.watermarkPosY = -1;
    }

    bool useWatermark;
    string watermarkText;

    public void SetWatermark(string watermark)
    {
        this.useWatermark = true;
        this.watermarkText = watermark;
        // Centres the text horizontally: width 100 and a 40-character string give X = (100 - 40) /
        // 2 - 1 = 29. The row is half the terminal height, and text wider than the terminal gives
        // a negative X.
        this.watermarkPosX = (this.terminal.width - watermark.Length) / 2 - 1;
        this.watermarkPosY = this.terminal.height / 2;
    }

    void OnDisable()
    {
        // Hides the terminal, drops cheat access, clears the material's texture and lifts any game
        // freeze set by a menu mode, so a disabled overlay does not leave the game paused.
        terminal.Disable();
        cheatsEnabled = false;

        debugTextMaterial.mainTexture = null;
        Globals.SetGameFreeze(false);
    }

    void OnDestroy()
    {
        debugTextMaterial.mainTexture = null;
        Globals.SetGameFreeze(false);
    }

    int profileIdxDt;
    MutableString mstr;

    void Update()
    {
        debugMap_.SetValueStr("CheatSystem", "Is pretty cool");

        CheatInputEvent cheatInputEvent = GetCheatInputEvent();

        DebugMenuSystem debugMenuActive = debugMenuSystem;

        bool isOverlayOpen = debugMenuActive.isOverlayOpen;
        // With the overlay open, this closes it to modeBlank. Otherwise it steps to the current
        // mode's next, falling back to modeDefault at the end of a chain.
        if (cheatInputEvent == CheatInputEvent.ToggleGeneralMenu)
        {
            if (isOverlayOpen)
            {
                SetCheatSystemMode(modeBlank);
            }
            else if (this.modeCurrent.next != null)
            {
                SetCheatSystemMode(this.modeCurrent.next);
            }
            else
            {
                SetCheatSystemMode(this.modeDefault);
            }
        }

        // Cycles modeAudio, modeAudioSources, then their next (null here), which the null check
        // below turns into modeDefault. From any other mode it jumps to modeAudio.
        if (cheatInputEvent == CheatInputEvent.ToggleAudioMenu)
        {
            if (this.modeCurrent == modeAudio)
            {
                SetCheatSystemMode(this.modeAudio.next);
            }
            else if (this.modeCurrent == modeAudioSources)
            {
                SetCheatSystemMode(this.modeAudioSources.next);
            }
            else
            {
                SetCheatSystemMode(modeAudio);
            }
        }

        // Ensures modeCurrent is set before the calls below, because a switch can store null.
        if (this.modeCurrent == null)
        {
            SetCheatSystemMode(modeDefault);
        }

        // The mode updates before the terminal toggle, so a mode switched inside this call decides
        // this frame's visibility.
        modeCurrent.Update(this, debugMenuSystem);
        popupHandler_.Update();

        if (debugMenuActive.isMenuOpen || debugMenuActive.isOverlayOpen)
        {
            debugMenuActive.Render();
        }

        // The terminal stays visible while a popup is showing, even if the mode itself needs no
        // terminal.
        if (modeCurrent.shouldTerminalBeOpen || popupHandler_.isPopupActive)
        {
            terminal.Enable();
        }
        else
        {
            terminal.Disable();
        }

        // Printed after the mode has drawn, so the watermark sits on top of the frame's text.
        if (this.useWatermark)
        {
            this.terminal.SetColor(8, 7);
            this.terminal.PrintAt(watermarkPosX, watermarkPosY, this.watermarkText);
        }

        // A true result from the recorder's per-frame update raises the autosave popup.
        if (CheatSystem.metricsRecorder.Update())
        {
            popupHandler_.Popup("METRICS AUTOSAVE");
        }
    }

    int watermarkPosX = -1;
    int watermarkPosY = -1;

    public DebugMenuSystem GetMenuSystem()
    {
        return debugMenuSystem;
    }

    public void AddDebugMap(DebugMap debugMap)
    {
        debugViewDebugMap.AddDebugMap(debugMap);
    }

    /// <summary>
    /// Returns true on the press frame and then repeats while the key is held. A press at frame 100
    /// stores 115. The first repeat fires at frame 120 (120 - 115 &gt; 4), and later ones fire
    /// every 5 frames, each storing the current frame.
    /// </summary>
    static bool CheckKey(KeyCode keycode, InControl.InputControl control, int frameCurrent, ref int frameLastActivation)
    {
        if (Input.GetKeyDown(keycode) || control.WasPressed)
        {
            frameLastActivation = frameCurrent + keyRepeatDelay;
            return true;
        }
        else if (Input.GetKey(keycode) || control.IsPressed)
        {
            if ((frameCurrent - frameLastActivation) > keyRepeatRate)
            {
                frameLastActivation = frameCurrent;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reports at most one event per frame, from the keyboard or the active InControl device. Later
    /// checks overwrite earlier ones, so the priority is Right, Left, Up, Down, Activate, Close.
    /// Every direction is checked on each call, so each repeat frame updates even when another
    /// event wins.
    /// </summary>
    public static DebugMenuSystem.InputEvent GetInputEvent()
    {
        DebugMenuSystem.InputEvent inputEvent = DebugMenuSystem.InputEvent.None;
        int frameCurrent = UnityEngine.Time.renderedFrameCount;

        InputDevice controller = InputManager.ActiveDevice;

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace) || controller.Action2.WasPressed)
        {
            inputEvent = DebugMenuSystem.InputEvent.Close;
        }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || controller.Action1.WasPressed)
        {
            inputEvent = DebugMenuSystem.InputEvent.Activate;
        }

        if (CheckKey(KeyCode.DownArrow, controller.DPadDown, frameCurrent, ref frameMenuDown))
        {
            inputEvent = DebugMenuSystem.InputEvent.Down;
        }
        if (CheckKey(KeyCode.UpArrow, controller.DPadUp, frameCurrent, ref frameMenuUp))
        {
            inputEvent = DebugMenuSystem.InputEvent.Up;
        }
        if (CheckKey(KeyCode.LeftArrow, controller.DPadLeft, frameCurrent, ref frameMenuLeft))
        {
            inputEvent = DebugMenuSystem.InputEvent.Left;
        }
        if (CheckKey(KeyCode.RightArrow, controller.DPadRight, frameCurrent, ref frameMenuRight))
        {
            inputEvent = DebugMenuSystem.InputEvent.Right;
        }
        return inputEvent;
    }

    /// <summary>
    /// Test setup: starts blank and cycles blank, status line, debug menu, blank, with every
    /// status-line option shown.
    /// </summary>
    private void SetTestBuild()
    {
        modeDebugMenu = new ModeDebugMenu();
        modeBlank = new ModeBlank();
        modeStatusLine = new ModeStatusLine(DebugViewStatusLine.Options.All);

        this.DisableWatermark();

        modeBlank.next = modeStatusLine;
        modeStatusLine.next = modeDebugMenu;
        modeDebugMenu.next = modeBlank;

        modeDefault = modeBlank;
    }

    /// <summary>
    /// Release setup: starts on system info, which after its display time hands over to the status
    /// line and makes it the default. From then on the cycle is status line, debug menu, blank,
    /// status line.
    /// </summary>
    private void SetReleaseBuild(DebugViewStatusLine.Options statusLineOpts)
    {
        modeDebugMenu = new ModeDebugMenu();
        modeStatusLine = new ModeStatusLine(statusLineOpts);
        modeSystemInfo = new ModeSystemInfo(2.0f, false);
        modeBlank = new ModeBlank();

        modeSystemInfo.next = modeStatusLine;

        modeStatusLine.next = modeDebugMenu;

        modeDebugMenu.next = modeBlank;

        modeBlank.next = modeStatusLine;

        modeDefault = modeSystemInfo;

        modeSystemInfo.defaultOverride = modeStatusLine;
    }

    private void SetNoCheatsBuild()
    {
        modeBlank = new ModeBlank();
        modeDefault = modeBlank;
    }

    private void SetExternalBuild()
    {
        // Release setup showing only FPS, plus the default watermark.
        SetReleaseBuild(DebugViewStatusLine.Options.ShowFPS);
        this.SetDefaultWatermark();
    }

    private void SetWatermarkBuild()
    {
        // No-cheats setup with the default watermark, which makes modeBlank keep the terminal
        // open.
        SetNoCheatsBuild();
        this.SetDefaultWatermark();
    }

    private void SetDefaultWatermark()
    {
        var str = $"{DebugViewStatusLine.GetBuildInfoText()}";
        str += "                        ";
        str += "Copyright 2022 Example Studio. Do not share.";
        this.SetWatermark(str);
    }

    /// <summary>
    /// Editor setup: the same blank, status line, debug menu cycle as the test build, with FPS,
    /// resolution, build ID and audio on the status line.
    /// </summary>
    private void SetEditor()
    {
        modeBlank = new ModeBlank();
        modeDebugMenu = new ModeDebugMenu();
        modeStatusLine = new ModeStatusLine(DebugViewStatusLine.Options.ShowFPS | DebugViewStatusLine.Options.ShowResolution | DebugViewStatusLine.Options.ShowBuildID | DebugViewStatusLine.Options.ShowAudio);

        this.DisableWatermark();

        modeBlank.next = modeStatusLine;
        modeStatusLine.next = modeDebugMenu;
        modeDebugMenu.next = modeBlank;

        modeDefault = modeBlank;
    }

    internal void SetCheatSystemMode(IMode modeNew)
    {
        // Clears the terminal first so the new mode starts on an empty screen. Switching to the
        // same mode still runs ExitMode, then EnterMode, on it, and null is accepted.
        this.terminal.Clear(color: 7);
        if (this.modeCurrent != null)
        {
            this.modeCurrent.ExitMode(this, this.debugMenuSystem);
        }
        this.modeCurrent = modeNew;
        if (modeNew != null)
        {
            modeNew.EnterMode(this, this.debugMenuSystem);
        }
    }

    internal void SetBlank()
    {
        SetCheatSystemMode(this.modeBlank);
    }

    internal void SetDefault()
    {
        SetCheatSystemMode(this.modeDefault);
    }

    internal void OverrideDefaultMode(IMode mode)
    {
        this.modeDefault = mode;
    }

    private static CheatInputEvent GetCheatInputEvent()
    {
        CheatInputEvent cheatInputEvent = CheatInputEvent.None;
        return cheatInputEvent;
    }

    void CheckPassword(Event evt)
    {
        var controller = InputManager.ActiveDevice;
        var pressedCheatButtons = false;

        if (this.cheatButtonsDown)
        {
            if (!pressedCheatButtons)
            {
                this.cheatButtonsDown = false;
            }
        }
        else
        {
            if (pressedCheatButtons)
            {
                this.cheatButtonsDown = true;
                this.cheatsEnabled = !this.cheatsEnabled;
                this.passwordCounter = 0;
            }
        }

        // Only key presses count. The offset from KeyCode.A gives a lowercase ASCII code, e.g.
        // KeyCode.C gives 97 + 2 = 99, 'c', which is compared with the next password character.
        if (evt.type == EventType.KeyDown && evt.keyCode != 0)
        {
            int c = 97 + (evt.keyCode - KeyCode.A);
            if (c == this.password[this.passwordCounter])
            {
                this.passwordCounter++;
                // Completing the sequence enables cheats and starts over. A wrong key resets
                // progress to zero without being rechecked as a first character.
                if (this.passwordCounter == this.password.Length)
                {
                    this.cheatsEnabled = true;
                    this.passwordCounter = 0;
                }
            }
            else
            {
                this.passwordCounter = 0;
            }
        }
    }

    /// <summary>
    /// Lists the menu's debug string, then for each cheat its behaviour's viewport position and
    /// whether that position is near the screen.
    /// </summary>
    [RuntimeInfo]
    string RuntimeInfo()
    {
        string str = "";

        str += debugMenuSystem.ToDebugString();
        str += "\n";

        var cam = UnityEngine.Camera.main;
        for (int i = 0, c = cheats.Length; i < c; i++)
        {
            var cheat = cheats[i];
            var behaviour = cheat.GetReference();
            if (behaviour != null)
            {
                var position = behaviour.transform.position;
                var viewportPos = cam.WorldToViewportPoint(position);
                // Allows a 0.1 margin past each screen edge: a viewport point at x = 1.05, y = 0.5
                // still counts as in bounds.
                var isInBounds = viewportPos.x < 1.1f && viewportPos.x > -0.1f && viewportPos.y < 1.1f && viewportPos.y > -0.1f;

                str += String.Format("{0}:\n  pos_v.x {1,8:N3} pos_v.y {2,8:N3} isInBounds: {3}\n",
                    behaviour.name,
                    viewportPos.x,
                    viewportPos.y,
                    isInBounds);
            }
            else
            {
                // Unresolved cheats are named by their first method, so methods needs at least one
                // entry.
                str += string.Format("{0}: not found", cheat.methods[0]);
            }
        }
        return str;
    }

    /// <summary>
    /// A state of the overlay. EnterMode and ExitMode bracket each stay, Update runs once per frame
    /// while the mode is current, and next is the mode the toggle input steps to.
    /// </summary>
    public interface IMode
    {
        IMode next { get; set; }
        bool shouldTerminalBeOpen { get; }
        void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem);
        void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem);
        void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem);
    }
}

/// <summary>
/// Opens the debug menu and freezes the game while it is current. Input goes to the menu; when
/// HandleEvent returns false, the overlay falls back to the default mode, and the switch unfreezes
/// the game through ExitMode.
/// </summary>
class ModeDebugMenu : CheatSystem.IMode
{
    public CheatSystem.IMode next { get; set; }
    public bool shouldTerminalBeOpen { get { return true; } }

    public void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        debugMenuSystem.OpenMenuSystem();
        Globals.SetGameFreeze(true);
    }

    public void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        Globals.SetGameFreeze(false);
    }

    public void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        DebugMenuSystem.InputEvent inputEvent = DebugMenuSystem.InputEvent.None;
        inputEvent = CheatSystem.GetInputEvent();

        debugMenuSystem.GetSelectedViewIdx();

        if (inputEvent != DebugMenuSystem.InputEvent.None)
        {
            if (!debugMenuSystem.HandleEvent(inputEvent))
            {
                cheatSystem.SetDefault();
            }
        }
    }
}

/// <summary>
/// Shows nothing of its own; the terminal stays open only for the watermark. shouldTerminalBeOpen
/// reads the CheatSystem stored by EnterMode, so it must not be read before the first EnterMode.
/// </summary>
class ModeBlank : CheatSystem.IMode
{
    public CheatSystem.IMode next { get; set; }
    public bool shouldTerminalBeOpen { get { return cheatSystem.watermarkEnabled; } }

    CheatSystem cheatSystem;

    public void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        this.cheatSystem = cheatSystem;
        debugMenuSystem.CloseMenuSystem();
    }

    public void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
    }

    public void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
    }
}

class ModeStatusLine : CheatSystem.IMode
{
    DebugViewStatusLine statusLineView;

    public CheatSystem.IMode next { get; set; }
    public bool shouldTerminalBeOpen { get { return true; } }

    public ModeStatusLine(DebugViewStatusLine.Options options)
    {
        statusLineView = new DebugViewStatusLine(options);
    }

    public void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        debugMenuSystem.CloseMenuSystem();
    }

    public void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
    }

    public void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        statusLineView.Render(debugMenuSystem.GetTerminal());
    }
}

/// <summary>
/// Shows basic info for totalDisplayTime seconds, then switches to next and, if defaultOverride is
/// set, installs it as the new default. With waitForWakeUp, the clock does not start until
/// SceneActivator reports wake-up done. Otherwise, if wake-up is still pending, the constructor
/// switches the loading UI mode off and the timeout switches it back on.
/// </summary>
class ModeSystemInfo : CheatSystem.IMode
{
    float timer = 0.0f;
    float totalDisplayTime;
    bool shouldWaitForWakeUp;
    readonly DebugViewBasicInfo infoView;

    public bool shouldTerminalBeOpen { get { return true; } }
    public CheatSystem.IMode next { get; set; }
    public CheatSystem.IMode defaultOverride { get; set; }

    public ModeSystemInfo(float displayTime, bool waitForWakeUp)
    {
        infoView = new DebugViewBasicInfo();
        this.totalDisplayTime = displayTime;
        this.shouldWaitForWakeUp = waitForWakeUp;

        if (!SceneActivator.IsWakeUpDone && !waitForWakeUp)
        {
            Globals.instance.sceneActivator.SwitchLoadingUIMode(false);
        }
    }

    public void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        debugMenuSystem.CloseMenuSystem();
    }

    public void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
    }

    public void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        if (shouldWaitForWakeUp && !SceneActivator.IsWakeUpDone)
        {
            return;
        }

        infoView.Render(debugMenuSystem.GetTerminal());

        // Accumulates Time.deltaTime: with 2.0 seconds at 60 frames per second, the switch happens
        // after about 120 frames. The timer resets so a later re-entry shows the full time again.
        timer += Time.deltaTime;
        if (timer >= totalDisplayTime)
        {
            cheatSystem.SetCheatSystemMode(next);
            if (defaultOverride != null)
            {
                cheatSystem.OverrideDefaultMode(defaultOverride);
            }
            timer = 0.0f;
            Globals.instance.sceneActivator.SwitchLoadingUIMode(true);
        }
    }
}

/// <summary>
/// Audio overlay: Close toggles the view's display mode instead of leaving it. Every other event,
/// including None, is passed to the view before it renders.
/// </summary>
class ModeAudio : CheatSystem.IMode
{
    DebugViewAudio debugViewAudio = new DebugViewAudio();

    public CheatSystem.IMode next { get; set; }
    public bool shouldTerminalBeOpen { get { return true; } }

    public void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        debugMenuSystem.CloseMenuSystem();
    }

    public void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
    }

    public void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        DebugMenuSystem.InputEvent inputEvent = DebugMenuSystem.InputEvent.None;
        inputEvent = CheatSystem.GetInputEvent();

        if (inputEvent == DebugMenuSystem.InputEvent.Close)
        {
            debugViewAudio.ToggleMode(debugMenuSystem.GetTerminal());
        }
        else
        {
            debugViewAudio.HandleEvent(inputEvent);
        }

        Terminal iplTerminal = debugMenuSystem.GetTerminal();
        debugViewAudio.Render(iplTerminal);
    }
}

/// <summary>
/// Audio source overlay: only Close is handled, toggling the view's display mode; the view renders
/// every frame.
/// </summary>
class ModeAudioSources : CheatSystem.IMode
{
    DebugViewAudioSources debugViewAudio = new DebugViewAudioSources();

    public CheatSystem.IMode next { get; set; }
    public bool shouldTerminalBeOpen { get { return true; } }

    public void EnterMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        debugMenuSystem.CloseMenuSystem();
    }

    public void ExitMode(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
    }

    public void Update(CheatSystem cheatSystem, DebugMenuSystem debugMenuSystem)
    {
        DebugMenuSystem.InputEvent inputEvent = DebugMenuSystem.InputEvent.None;

        inputEvent = CheatSystem.GetInputEvent();
        if (inputEvent == DebugMenuSystem.InputEvent.Close)
        {
            debugViewAudio.ToggleMode(debugMenuSystem.GetTerminal());
        }

        Terminal iplTerminal = debugMenuSystem.GetTerminal();
        debugViewAudio.Render(iplTerminal);
    }
}
