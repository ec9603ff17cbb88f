/// <summary>
/// Indices into the terminal's 16-colour palette, passed to Terminal.SetColor and DrawBox as
/// foreground and background. LIGHTGRAY is the background a cleared terminal shows.
/// </summary>
public static class TerminalColorID
{
    public const uint BLACK = 0;
    public const uint LIGHTGRAY = 7;
    public const uint RED = 12;
    public const uint YELLOW = 14;
}
