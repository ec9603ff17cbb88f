/*
 * Holds at most one acquired request at a time. LoadAsset clears the previous request, acquires
 * the address and registers Poll on the manager's updater. Poll checks each tick until the request
 * leaves Loading. It then unregisters itself, copies the final status and raises exactly one
 * callback.
 */
using System;

namespace Welbelor.AssetManagement
{
    /// <summary>
    /// Loads one addressable asset through the AssetManager. OnSuccess or OnFailure is raised once
    /// per LoadAsset, on a later frame tick, never inside LoadAsset itself; Clear cancels a pending
    /// callback and releases the asset. Subscribers stay subscribed across Clear and reloads.
    /// </summary>
    public class AddressablesAssetLoader<T> : AssetLoader<T> where T : UnityEngine.Object
    {
        private AssetRequest _request;
        private AssetRequestStatus _status = AssetRequestStatus.Ready;
        private BitCode.IServiceUpdater _pollUpdater;

        public event Action<T> OnSuccess;
        public event Action OnFailure;

        public override AssetRequestStatus Status => _status;

        public override void LoadAsset(string address)
        {
            // Releases the old reference and stops its poll, so a completion of the previous
            // address can't fire after the new load starts.
            Clear();
            _request = AssetManager.Instance.Acquire<T>(address);
            // Set even if Acquire returned an already finished request, so the callback still
            // arrives from Poll on a later tick.
            _status = AssetRequestStatus.Loading;
            if (_pollUpdater == null)
            {
                _pollUpdater = AssetManager.Instance.Updater;
                _pollUpdater.Register(Poll);
            }
        }

        public override T GetAsset()
        {
            return _status == AssetRequestStatus.Success ? _request.Asset as T : null;
        }

        public override void Clear()
        {
            StopPolling();
            if (_request != null)
            {
                AssetManager.Instance.Release(_request);
                _request = null;
            }
            // Ready rather than Success, so GetAsset returns null once released.
            _status = AssetRequestStatus.Ready;
        }

        private void Poll()
        {
            if (_request == null)
            {
                StopPolling();
                return;
            }
            if (_request.Status == AssetRequestStatus.Loading)
            {
                return;
            }

            // Unregistering before the callbacks means a handler that calls LoadAsset registers a
            // fresh poll instead of having it removed afterwards.
            StopPolling();
            _status = _request.Status;
            // Every other finished status, such as Error or KeyNotFound, goes to OnFailure.
            if (_status == AssetRequestStatus.Success)
            {
                OnSuccess?.Invoke(_request.Asset as T);
            }
            else
            {
                OnFailure?.Invoke();
            }
        }

        private void StopPolling()
        {
            if (_pollUpdater != null)
            {
                _pollUpdater.Unregister(Poll);
                _pollUpdater = null;
            }
        }
    }
}
