/*
 * Loads a baked shadow texture for a DirectChart from Addressables and stores it on the chart. The
 * constructor builds the address once from a fixed prefix and the chart's file name.
 * LoadTextureFromFile runs the load as a coroutine on the chart; the coroutine yields on a
 * TextureLoadRoutine until the request succeeds or fails, then writes the texture to the
 * compressed or the generated slot. UnloadTexture and Dispose stop that coroutine and release the
 * loader.
 */
using System;
using System.Collections;
using Welbelor.AssetManagement;
using UnityEngine;

namespace Welbelor.Fx
{
    public class BakedShadowMap : IDisposable
    {
        public const string SavePath = "Assets/Scripts/URP/DirectStorage/";
        private const string FileNamePrefix = "DirectChart-";
        private const string FileFormat = ".asset";
        
        private DirectChart _chart;
        private TextureLoadRoutine _textureLoadRoutine;
        private DictionaryNoAlloc<byte[]> _shadowTextureCache;
        private Coroutine _loadCoroutine;

        public BakedShadowMap(DirectChart chart)
        {
            _chart = chart;
            // The address is fixed here, so a later change to the chart's file name is not picked
            // up.
            _textureLoadRoutine = new TextureLoadRoutine(FileNamePrefix + _chart.GetBakedShadowMapFileName());
        }

        /// <summary>
        /// UnloadTexture runs before _chart is cleared, so the running coroutine is stopped on the
        /// chart and the loader is released.
        /// </summary>
        public void Dispose()
        {
            UnloadTexture();
            _chart = null;
        }

        public void SetSettings(PlatformShadowResolutionSettings settings)
        {
        }

        public void LoadTextureFromFile()
        {
            // Stopping the previous run first means at most one load coroutine writes to the
            // chart.
            if (_loadCoroutine != null)
            {
                _chart.StopCoroutine(_loadCoroutine);
            }
            _loadCoroutine = _chart.StartCoroutine(LoadTextureFromFileRoutine());
        }

        public void UnloadTexture()
        {
            if (_chart && _chart.gameObject != null)
            {
            }

            _shadowTextureCache?.Clear();

            if (_textureLoadRoutine != null)
            {
                if (_chart != null && _loadCoroutine != null)
                {
                    // Stopping uses the handle returned by StartCoroutine.
                    _chart.StopCoroutine(_loadCoroutine);
                }
                _loadCoroutine = null;
                // Releasing only after the coroutine is stopped matters, because keepWaiting reads
                // _loader, which Clear sets to null.
                _textureLoadRoutine.Clear();
            }
        }

        private IEnumerator LoadTextureFromFileRoutine()
        {
            _textureLoadRoutine.StartLoading();
            // Resumes on success and on error alike, so the branch below runs in both cases.
            yield return _textureLoadRoutine;

            _textureLoadRoutine.GetStatus();
            
            // useCompressed is read when the load finishes, not when it starts.
            if (_chart.useCompressed)
            {
                _chart.compressed = _textureLoadRoutine.GetTexture();
            }
            else
            {
                _chart.generatedTexture = _textureLoadRoutine.GetTexture();
            }
        }
        
        /// <summary>
        /// A zero-length array counts as empty.
        /// </summary>
        private bool IsEmpty(byte[] data)
        {
            bool empty = true;
            
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != 0)
                {
                    empty = false;
                    break;
                }
            }

            return empty;
        }

        private class TextureLoadRoutine : CustomYieldInstruction
        {
            private AssetLoader<Texture2D> _loader;
            private string _address;

            /// <summary>
            /// Each frame, the coroutine keeps waiting while the request is in any state other than
            /// Success or Error.
            /// </summary>
            public override bool keepWaiting => _loader.Status != AssetRequestStatus.Success
                && _loader.Status != AssetRequestStatus.Error;

            public TextureLoadRoutine(string address)
            {
                _address = address;
            }

            public void StartLoading()
            {
                // Any earlier request is released before a new loader replaces it, so restarting
                // does not keep two requests alive.
                _loader?.Clear();
                _loader = new AddressablesAssetLoader<Texture2D>();
                _loader.LoadAsset(_address);
            }

            public Texture2D GetTexture()
            {
                return _loader.GetAsset();
            }

            public AssetRequestStatus GetStatus()
            {
                if (_loader == null)
                {
                    // Reports KeyNotFound when no load has been started or the loader was cleared.
                    return AssetRequestStatus.KeyNotFound;
                }

                return _loader.Status;
            }

            public void Clear()
            {
                _loader?.Clear();
                _loader = null;
            }
        }
    }
}
