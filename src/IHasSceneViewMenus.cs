/// <summary>
/// A component offering its own items for the editor's scene-view right-click menu; items are
/// numbered 0 to menuItemCount - 1.
/// </summary>
public interface IHasSceneViewMenus
{
    int menuItemCount { get; }
    string GetMenuItemName(int itemIdx);
    void ExecuteMenuItem(int itemIdx);
}
