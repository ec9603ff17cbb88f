using static DebugMenuSystem;

/// <summary>
/// A page of the debug menu. The menu calls EnterView when the page is entered and ExitView when it
/// is left, hands it the input events while it has focus (HandleEvent returns false to leave the
/// page) and lets it draw on the terminal every frame. An overlay page is drawn on its own, without
/// the menu around it.
/// </summary>
public interface IDebugView
{
    bool isOverlay { get; }
    string title { get; }
    void EnterView();
    void ExitView();
    bool HandleEvent(InputEvent evt);
    void Render(Terminal terminal);
}
