/// <summary>
/// Kinds of UI sound cues, such as item focus changes, credits, and splash menu events.
/// </summary>
public enum UIAudioType
{
    Default = 0,
    EnterItem,
    ExitItem,
    ChangeItem,
    CreditsStart,
    CreditsStop,
    SplashMenuOpen,
    SplashMenuClose
}
