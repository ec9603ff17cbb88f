/*
 * Loads a sprite by Addressables id into a UI Image, using a fallback sprite when loading fails or
 * the image is cleared. A single loader is created lazily, with its handlers attached once. Each
 * later InitLoader call clears it before a new request, and OnDestroy clears it as well.
 */
using Welbelor.AssetManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIImageLoader : MonoBehaviour
    {
        [SerializeField] private Image _targetImage;
        [SerializeField] private GameObject _loadingIndicator;
        [SerializeField] private Sprite _fallbackSprite; // used if can't loaded or no asset specified in level
        [SerializeField] private bool _enableOnLoad;

        private AddressablesAssetLoader<Sprite> _loader;

        private void Awake()
        {
            InitLoader();
        }

        private void OnDestroy()
        {
            _loader?.Clear();
        }

        public void Load(string id, Sprite fallbackOverride = null)
        {
            // Creates the loader if Awake has not run yet; otherwise clears the previous request
            // before the new id is requested.
            InitLoader();
            if (fallbackOverride != null)
            {
                // The override replaces the stored fallback for all later failures and ClearImage
                // calls, not only for this load.
                _fallbackSprite = fallbackOverride;
            }
            
            _loader.LoadAsset(id);
        }

        public void ClearImage()
        {
            _loader?.Clear();

            // With no fallback, the Image keeps its current sprite after clearing.
            if (_fallbackSprite != null)
            {
                _targetImage.sprite = _fallbackSprite;
            }
        }

        private void InitLoader()
        {
            if (_loader == null)
            {
                _loader = new AddressablesAssetLoader<Sprite>();
                _loader.OnSuccess += HandleLoadingSucceeded;
                _loader.OnFailure += HandleLoadingFailed;
            }
            else
                _loader.Clear();
        }

        private void HandleLoadingSucceeded(Sprite asset)
        {
            _targetImage.sprite = asset;
            // This only turns the Image on; a failed load never changes whether it is enabled.
            if(_enableOnLoad)
                _targetImage.enabled = true;
        }

        private void HandleLoadingFailed()
        {
            if (_fallbackSprite != null)
            {
                _targetImage.sprite = _fallbackSprite;
            }
        }
    }
}
