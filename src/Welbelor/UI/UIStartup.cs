/*
 * Loads the addressable prefab named in _loadingBarPrefab when LoadAssets is called and sets
 * IsDoneLoading on success and failure alike. The object survives scene loads until a UIManager
 * exists, then destroys itself and clears the loader.
 */
using Welbelor.AssetManagement;
using Welbelor.Platform;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Welbelor.UI
{
    public class UIStartup : MonoBehaviour
    {
        [SerializeField] private string _loadingBarPrefab;

        private AddressablesAssetLoader<GameObject> _prefabLoader;
 
        public bool IsDoneLoading { get; private set; }


        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        public void LoadAssets()
        {
            _prefabLoader = new AddressablesAssetLoader<GameObject>();
            _prefabLoader.OnSuccess += HandleSuccess;
            _prefabLoader.OnFailure += HandleFailure;
            _prefabLoader.LoadAsset(_loadingBarPrefab);
        }

        private void HandleFailure()
        {
            IsDoneLoading = true;
        }

        private void HandleSuccess(GameObject obj)
        {
            IsDoneLoading = true;
        }

        /// <summary>
        /// Checked every frame, so this object is gone on the first frame after Globals.uiManager
        /// is set.
        /// </summary>
        private void Update()
        {
            // destroy this if we somehow made it into the main scene
            if (Globals.uiManager != null)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (_prefabLoader != null)
            {
                _prefabLoader.Clear();
            }
        }
    }
}
