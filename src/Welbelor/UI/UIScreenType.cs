/*
 * Identifies each UI screen. Default is zero and the rest count upward in declaration order, so
 * inserting an entry renumbers every later screen.
 */
namespace Welbelor.UI
{
    public enum UIScreenType
    {
        Default = 0,
        InGameScreen,
        Pause,
        LoadState,
        Settings,
        GraphicsSettings,
        KeyboardSettings,
        BrightnessAdjust,
        ResolutionAdjust,
        ControllerSettings,
        Credits,
        Dialog,
        LanguageChange,
        Pause_Splash,
        ControllerDisconnected,
        Intro,
        Loading
    }
}
