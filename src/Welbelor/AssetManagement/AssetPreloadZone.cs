/*
 * Loads a set of addressable assets while the player is inside a trigger volume and releases them
 * when the player leaves or the zone is destroyed. The loader is created on first entry and
 * reused. Each entry clears it, registers every address again and loads them all.
 */
using UnityEngine;

namespace Welbelor.AssetManagement
{
    public abstract class AssetPreloadZone<T> : MonoBehaviour where T : UnityEngine.Object
    {
        [SerializeField] private string[] _addresses;
        
        private bool _playerInside;
        
        private AddressablesAssetGroupLoader<T> _loader;

        private void Awake()
        {
        }

        private void OnDestroy()
        {
            UnloadAssets();
        }

        private void LoadAssets()
        {
            if (_addresses == null)
            {
                return;
            }
            
            if (_loader == null)
            {
                _loader = new AddressablesAssetGroupLoader<T>();
            }
            
            // Clearing first keeps repeated entries from registering the same addresses twice.
            _loader.Clear();

            foreach (var address in _addresses)
            {
                _loader.RegisterAsset(address);
            }
            _loader.LoadAll();
        }

        private void UnloadAssets()
        {
            _loader?.Clear();
        }
        
        private void OnTriggerEnter(Collider coll)
        {
            // Only the player's own collider counts; other colliders entering are ignored.
            if (coll == Globals.player.collider)
            {
                _playerInside = true;
                LoadAssets();
            }
        }

        private void OnTriggerExit(Collider coll)
        {
            if (coll == Globals.player.collider)
            {
                _playerInside = false;
                UnloadAssets();
            }
        }
    }
}
