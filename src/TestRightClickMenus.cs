/*
 * Offers two scene view menu items through IHasSceneViewMenus, and each item logs its own message.
 */
using UnityEngine;

public class TestRightClickMenus : MonoBehaviour, IHasSceneViewMenus
{
    public int menuItemCount
    {
        get
        {
            // Must match the number of indices handled in the two switches below.
            return 2;
        }
    }

    public void ExecuteMenuItem(int itemIdx)
    {
        switch (itemIdx)
        {
            case 0:
                Debug.Log("Hey I'm a menu!");
                break;
            case 1:
                Debug.Log("I'm also a menu!");
                break;
        }
    }

    public string GetMenuItemName(int itemIdx)
    {
        switch (itemIdx)
        {
            case 0:
                return "The first menu";
            case 1:
                return "The second menu";
        }
        // An index other than 0 or 1 gets no name, and ExecuteMenuItem does nothing for it.
        return null;
    }
}
