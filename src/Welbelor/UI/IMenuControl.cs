/*
 * Controls a UIMenuModel menu, reading and setting the highlighted item index and updating through
 * a bool-returning call.
 */
namespace Welbelor.UI
{
    public interface IMenuControl 
    {
        int HighlightedItemIndex
        {
            get;
        }

        void SetMenu(UIMenuModel menu);

        bool UpdateMenu();

        void SetHighlightedItem(int index);
    }
}
