namespace Welbelor.AssetManagement
{
    /// <summary>
    /// State of an asset load. Ready: nothing in flight (idle, or for a group every requested asset
    /// has finished). Loading: a request is in flight. Success, Error, KeyNotFound: how a single
    /// request ended.
    /// </summary>
    public enum AssetRequestStatus
    {
        Ready,
        Loading,
        Success,
        Error,
        KeyNotFound
    }
}
