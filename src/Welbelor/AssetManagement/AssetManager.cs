using System;
using System.Collections.Generic;
using BitCode;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Welbelor.AssetManagement
{
    /// <summary>
    /// One shared, reference-counted Addressables request per address: loaders acquire and release
    /// requests here, so two loaders of the same address share one handle, and the handle is
    /// released when the last loader lets go. Requests are advanced once per frame on a service
    /// updater, on which the loaders also deliver their callbacks (never inside the call that
    /// started the load).
    /// </summary>
    public class AssetManager
    {
        private static AssetManager _instance;

        public static AssetManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssetManager();
                }
                return _instance;
            }
        }

        private readonly Dictionary<string, AssetRequest> _requests = new Dictionary<string, AssetRequest>();
        private readonly List<AssetRequest> _loading = new List<AssetRequest>();
        private ServiceUpdater _updater;

        /// <summary>
        /// Every live request by key (the address, suffixed with the asset type when one address is
        /// loaded as two types).
        /// </summary>
        public IDictionary<string, AssetRequest> GetAllRequests()
        {
            return _requests;
        }

        /// <summary>
        /// The frame tick the loaders poll on. A new one replaces a tick whose driver object is
        /// gone; the requests of that older world are dropped with it.
        /// </summary>
        internal IServiceUpdater Updater
        {
            get
            {
                if (_updater == null || !_updater.IsRunning)
                {
                    _requests.Clear();
                    _loading.Clear();
                    _updater = new ServiceUpdater();
                    _updater.Register(Update);
                }
                return _updater;
            }
        }

        internal AssetRequest Acquire<T>(string address) where T : Object
        {
            IServiceUpdater updater = Updater;
            string key = address ?? string.Empty;
            if (_requests.TryGetValue(key, out AssetRequest existing) && existing.AssetType != typeof(T))
            {
                key = key + " (" + typeof(T).Name + ")";
            }

            if (!_requests.TryGetValue(key, out AssetRequest request))
            {
                request = new AssetRequest<T>(key, address);
                _requests.Add(key, request);
                request.Start();
                if (request.Status == AssetRequestStatus.Loading)
                {
                    _loading.Add(request);
                }
            }

            request.ReferenceCount++;
            return request;
        }

        internal void Release(AssetRequest request)
        {
            if (request == null || request.ReferenceCount <= 0)
            {
                return;
            }

            request.ReferenceCount--;
            if (request.ReferenceCount == 0)
            {
                if (_requests.TryGetValue(request.Key, out AssetRequest current) && current == request)
                {
                    _requests.Remove(request.Key);
                }
                _loading.Remove(request);
                request.ReleaseHandle();
            }
        }

        private void Update()
        {
            for (int i = _loading.Count - 1; i >= 0; i--)
            {
                if (_loading[i].Poll())
                {
                    _loading.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// A shared load of one address.
    /// </summary>
    public abstract class AssetRequest
    {
        public string Key { get; }
        public string Address { get; }
        public abstract Type AssetType { get; }
        public AssetRequestStatus Status { get; protected set; } = AssetRequestStatus.Ready;
        public Object Asset { get; protected set; }
        public int ReferenceCount { get; internal set; }

        protected AssetRequest(string key, string address)
        {
            Key = key;
            Address = address;
        }

        internal abstract void Start();

        /// <summary>
        /// Takes the result once the handle is done; returns true when the request has finished.
        /// </summary>
        internal abstract bool Poll();

        internal abstract void ReleaseHandle();

        public override string ToString()
        {
            return Key + ": " + Status + " (refs " + ReferenceCount + ")";
        }
    }

    internal class AssetRequest<T> : AssetRequest where T : Object
    {
        private AsyncOperationHandle<T> _handle;
        private bool _hasHandle;

        public override Type AssetType => typeof(T);

        public AssetRequest(string key, string address) : base(key, address)
        {
        }

        internal override void Start()
        {
            if (string.IsNullOrEmpty(Address))
            {
                Status = AssetRequestStatus.KeyNotFound;
                return;
            }

            Status = AssetRequestStatus.Loading;
            try
            {
                _handle = Addressables.LoadAssetAsync<T>(Address);
                _hasHandle = true;
            }
            catch (InvalidKeyException)
            {
                Status = AssetRequestStatus.KeyNotFound;
                return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = AssetRequestStatus.Error;
                return;
            }
            Poll();
        }

        internal override bool Poll()
        {
            if (Status != AssetRequestStatus.Loading)
            {
                return true;
            }
            if (!_handle.IsDone)
            {
                return false;
            }

            if (_handle.Status == AsyncOperationStatus.Succeeded)
            {
                Asset = _handle.Result;
                Status = AssetRequestStatus.Success;
            }
            else if (_handle.OperationException is InvalidKeyException)
            {
                Status = AssetRequestStatus.KeyNotFound;
            }
            else
            {
                Status = AssetRequestStatus.Error;
            }
            return true;
        }

        internal override void ReleaseHandle()
        {
            if (_hasHandle)
            {
                _hasHandle = false;
                Addressables.Release(_handle);
            }
            Asset = null;
            Status = AssetRequestStatus.Ready;
        }
    }
}
