using UnityEngine;

namespace DebugViewBookmarks
{
    /// <summary>
    /// What the bookmarks view needs from the running scene: moving the player to a bookmarked
    /// position.
    /// </summary>
    public interface IBookmarkSceneHelper
    {
        void PlacePlayer(Vector3 pos);
    }
}
