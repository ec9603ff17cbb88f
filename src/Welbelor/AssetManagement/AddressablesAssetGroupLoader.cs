using System;
using System.Collections.Generic;

namespace Welbelor.AssetManagement
{
    /// <summary>
    /// Loads a set of addressable assets: RegisterAsset collects addresses, LoadAll requests every
    /// registered address not yet requested, LoadNext only the next one (for one-at-a-time
    /// cascades). OnSingleSuccess / OnSingleFailure report each address as it finishes, on a later
    /// frame tick; OnDone follows once every registered address has finished. Status is Loading
    /// while anything is in flight and Ready otherwise. Clear releases everything and forgets the
    /// addresses; subscribers stay.
    /// </summary>
    public class AddressablesAssetGroupLoader<T> where T : UnityEngine.Object
    {
        private class Entry
        {
            public string address;
            public AssetRequest request;
            public AssetRequestStatus status = AssetRequestStatus.Ready;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private BitCode.IServiceUpdater _pollUpdater;

        public event Action OnDone;
        public event Action<string> OnSingleSuccess;
        public event Action<string> OnSingleFailure;

        public AssetRequestStatus Status
        {
            get
            {
                foreach (Entry entry in _entries)
                {
                    if (entry.status == AssetRequestStatus.Loading)
                    {
                        return AssetRequestStatus.Loading;
                    }
                }
                return AssetRequestStatus.Ready;
            }
        }

        /// <summary>
        /// Adds the address to the set; an address already registered is ignored.
        /// </summary>
        public void RegisterAsset(string address)
        {
            if (!IsAssetRegistered(address))
            {
                _entries.Add(new Entry { address = address });
            }
        }

        public bool IsAssetRegistered(string address)
        {
            return Find(address) != null;
        }

        public void LoadAll()
        {
            foreach (Entry entry in _entries)
            {
                if (entry.request == null)
                {
                    Request(entry);
                }
            }
        }

        public void LoadNext()
        {
            foreach (Entry entry in _entries)
            {
                if (entry.request == null)
                {
                    Request(entry);
                    return;
                }
            }
        }

        /// <summary>
        /// The loaded asset of a registered address, or null if it is not (successfully) loaded.
        /// </summary>
        public T GetAsset(string address)
        {
            Entry entry = Find(address);
            if (entry == null || entry.status != AssetRequestStatus.Success)
            {
                return null;
            }
            return entry.request.Asset as T;
        }

        public void Clear()
        {
            StopPolling();
            foreach (Entry entry in _entries)
            {
                if (entry.request != null)
                {
                    AssetManager.Instance.Release(entry.request);
                }
            }
            _entries.Clear();
        }

        private void Request(Entry entry)
        {
            entry.request = AssetManager.Instance.Acquire<T>(entry.address);
            entry.status = AssetRequestStatus.Loading;
            if (_pollUpdater == null)
            {
                _pollUpdater = AssetManager.Instance.Updater;
                _pollUpdater.Register(Poll);
            }
        }

        private void Poll()
        {
            // Callbacks may register, load or clear, so walk a snapshot and re-check membership.
            Entry[] snapshot = _entries.ToArray();
            bool anyFinished = false;
            foreach (Entry entry in snapshot)
            {
                if (entry.status != AssetRequestStatus.Loading || entry.request.Status == AssetRequestStatus.Loading || !_entries.Contains(entry))
                {
                    continue;
                }

                entry.status = entry.request.Status;
                anyFinished = true;
                if (entry.status == AssetRequestStatus.Success)
                {
                    OnSingleSuccess?.Invoke(entry.address);
                }
                else
                {
                    OnSingleFailure?.Invoke(entry.address);
                }
            }

            bool inFlight = false;
            bool allFinished = _entries.Count > 0;
            foreach (Entry entry in _entries)
            {
                if (entry.status == AssetRequestStatus.Loading)
                {
                    inFlight = true;
                }
                if (entry.request == null || entry.status == AssetRequestStatus.Loading)
                {
                    allFinished = false;
                }
            }

            if (!inFlight)
            {
                StopPolling();
            }
            if (anyFinished && allFinished)
            {
                OnDone?.Invoke();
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

        private Entry Find(string address)
        {
            foreach (Entry entry in _entries)
            {
                if (entry.address == address)
                {
                    return entry;
                }
            }
            return null;
        }
    }
}
