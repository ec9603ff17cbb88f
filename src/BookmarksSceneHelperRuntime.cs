/*
 * Bookmark scene helper that moves the player at runtime through UniverseUtils.
 */
using DebugViewBookmarks;
using Welbelor;
using UnityEngine;

public class BookmarksSceneHelperRuntime : IBookmarkSceneHelper
{
    public void PlacePlayer(Vector3 pos)
    {
        UniverseUtils.PlacePlayerRuntime(pos);
    }
}
