namespace Welbelor
{
    /// <summary>
    /// Default is the zero value and doesn't mark a real event.
    /// </summary>
    public enum GameStateEventType
    {
        Default,

        /// <summary>
        /// Player needs to load to a new scene that is not reachable at the current location.
        /// </summary>
        SceneUnreachable,

        /// <summary>
        /// Player can now warp to a new world (we should add an UI picture for it when available).
        /// </summary>
        WorldAvailable,

        /// <summary>
        /// A world is no longer available.
        /// </summary>
        WorldUnavailable,
        
        /// <summary>
        /// The current world warp point has changed (this happens on warping and on 
        /// secrets created later in the game).
        /// </summary>
        WorldWarpPointChange,

        /// <summary>
        /// Player changed to a scene that is reachable (i.e. player made it to that scene).
        /// </summary>
        SceneReachable
    }

}
