namespace Welbelor.AssetManagement
{
    /// <summary>
    /// A load of one asset by address that can be polled through Status.
    /// </summary>
    public abstract class AssetLoader<T> where T : UnityEngine.Object
    {
        public abstract AssetRequestStatus Status { get; }

        /// <summary>
        /// Starts loading the address, releasing whatever this loader held before.
        /// </summary>
        public abstract void LoadAsset(string address);

        /// <summary>
        /// The loaded asset, or null unless Status is Success.
        /// </summary>
        public abstract T GetAsset();

        /// <summary>
        /// Releases the asset; Status returns to Ready.
        /// </summary>
        public abstract void Clear();
    }
}
