using Welbelor;

/// <summary>
/// How the sparse texture should be loaded.
/// </summary>
public enum SparseTextureLoadStrategy
{
    /// <summary>
    /// Doesn't issue any request. 
    /// </summary>
    Default = 0,

    /// <summary>
    /// The texture is initialized at the beginning when the scene becomes
    /// loaded. 
    /// </summary>
    LoadAtStart = 1,

    /// <summary>
    /// The texture is follows the player as they move, initializing 
    /// regions around the player and loading them from a separate file.
    /// </summary>
    FollowPlayerLoadFromFile = 2,

    /// <summary>
    /// The texture is follows the player as they move, initializing 
    /// regions around the player and caching the data they need. 
    /// </summary>
    FollowPlayerCacheData = 3,

    /// <summary>
    /// The texture is initialized with regions defined in a collider. 
    /// </summary>
    RegionsLoadFromFile = 4
}
