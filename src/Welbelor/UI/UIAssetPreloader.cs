/*
 * Keeps Addressables sprite loaders for save-point preview images. A main buffer holds images
 * around the current save state, and an additional buffer holds the other visible states. A
 * separate loader can preload the loading-screen object by address. Image IDs are built from the
 * lowercased state name.
 */
using UnityEngine;
using Welbelor.AssetManagement;
using Welbelor.Platform;

namespace Welbelor.UI
{
    public class UIAssetPreloader : MonoBehaviour
    {
        /// <summary>
        /// Caps how many images the main buffer registers, the current state's image included.
        /// </summary>
        [SerializeField, Min(1f)] private int _savePointPreviewBufferSize = 10;
        [SerializeField] private string _loadingScreenAddress = null;

        private AddressablesAssetGroupLoader<Sprite> _mainSavePointBuffer = new AddressablesAssetGroupLoader<Sprite>();
        private AddressablesAssetGroupLoader<Sprite> _additionalSavePointBuffer = new AddressablesAssetGroupLoader<Sprite>();
        private AddressablesAssetLoader<GameObject> _loadingScreenPreloader;

        // We store this here so that we don't waste time in Get()
        private GameStatesDataContainer _cachedGameStatesData;

        /// <summary>
        /// Only the main buffer is cleared before rebuilding; the additional buffer is left as is.
        /// </summary>
        public void RefreshPreloadedSavePointImages()
        {
            _mainSavePointBuffer.Clear();
            PreloadSavePointImagesInBuffer();
        }

        public void PreloadSavePointImagesInBuffer()
        {
            if (_cachedGameStatesData == null)
            {
                _cachedGameStatesData = GameStatesDataContainer.Get();
            }

            var visibleStates = _cachedGameStatesData.GetVisibleStates();
            var currentStateIndex = LoadGameStateSystem.GetClosestStateIndex(visibleStates, Save.SaveSystem.Instance.GameProgressSave.savedData.gameState);

            _mainSavePointBuffer.RegisterAsset(GetImageID(visibleStates[currentStateIndex]));

            // The current state's image counts as the first of the buffer.
            int count = 1;

            // Preview ~BufferSize images. We preview states surrounding the current state.
            var bufferCenter = currentStateIndex - _savePointPreviewBufferSize / 2;
            // With size 10 and current index c, the loop starts at c-5 and stops after 9 more
            // registrations, at c+3, so c itself is registered again within the loop.
            var bufferEnd = bufferCenter + _savePointPreviewBufferSize;

            if (count < _savePointPreviewBufferSize)
            {
                for (int i = bufferCenter; i <= bufferEnd; i++)
                {
                    if (count >= _savePointPreviewBufferSize)
                    {
                        break;
                    }

                    // The double modulo wraps negative indices; e.g. i = -4 with 20 visible states
                    // gives ((-4 % 20) + 20) % 20 = 16.
                    var state = visibleStates[((i % visibleStates.Length) + visibleStates.Length) % visibleStates.Length];
                    _mainSavePointBuffer.RegisterAsset(GetImageID(state));
                    count++;
                }
            }
            _mainSavePointBuffer.LoadAll();
        }

        internal void UnloadAll()
        {
            _additionalSavePointBuffer.Clear();
            _mainSavePointBuffer.Clear();
        }

        public void PreloadRemainingSavePointImages()
        {
            foreach (var state in GameStatesDataContainer.Get().GetVisibleStates())
            {
                var itemID = GetImageID(state);
                // Only states not already registered in the main buffer go into the additional
                // buffer.
                if (!_mainSavePointBuffer.IsAssetRegistered(itemID))
                {
                    _additionalSavePointBuffer.RegisterAsset(itemID);
                }
            }
            _additionalSavePointBuffer.LoadAll();
        }

        public void ClearRemainingSavePointImages()
        {
            _additionalSavePointBuffer.Clear();
        }

        public void PreloadLoadingScreenAssets()
        {
            if (_loadingScreenPreloader == null)
            {
                _loadingScreenPreloader = new AddressablesAssetLoader<GameObject>();
            }
            _loadingScreenPreloader.LoadAsset(_loadingScreenAddress);
        }

        public void ClearLoadingScreenAssets()
        {
            // Does nothing if PreloadLoadingScreenAssets was never called.
            _loadingScreenPreloader?.Clear();
        }

        private string GetImageID(LoadGameStateSystem.GameStates state)
        {
            // E.g. the intro state gives ui\intro.
            return @"ui\" + state.ToString().ToLower();
        }
    }
}
