/*
 * Builds the list of screen resolutions offered to the player and applies the one chosen. Init
 * must run first: it filters Screen.resolutions down to unique 16:9 and 16:10 sizes in
 * _supportedResolutions and records the tallest reported height. Every other method reads or
 * indexes that list, so its indices are what SetResolution and GetResolutionName expect.
 * SetMaxResolution picks the tallest, then widest, entry and applies it through SetResolution.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Welbelor.Settings
{
    public class ResolutionSettings
    {
        /// <summary>
        /// This class only ever sets it to true, and only when SetResolution actually changes the
        /// window size.
        /// </summary>
        public bool Modified { get; set; }

        /// <summary>
        /// Tolerance for matching a width/height ratio to a supported aspect; 1366 × 768 gives
        /// 1.77865 against 1.77778, a gap of about 0.0009, so it counts as 16:9.
        /// </summary>
        private const float AspectComparisonThreshold = 0.001f;

        private static readonly float[] _supportedAspects = new[]
        {
            16f / 9f,
            16f / 10f
        };

        /// <summary>
        /// Tallest height in Screen.resolutions regardless of aspect, with the refresh rate of the
        /// first mode found at that height; both start at zero and are filled by Init.
        /// </summary>
        private int _maxRezHeight = 0;
        private int _maxRezRefresh = 0;

        public void Init()
        {
            foreach (var res in Screen.resolutions)
            {
                bool allowedResolutions = false;
                float resAspect = (float)res.width / res.height;
                foreach (float aspect in _supportedAspects)
                {
                    if (Mathf.Abs(aspect - resAspect) <= AspectComparisonThreshold)
                    {
                        allowedResolutions = true;
                    }
                }
                // no duplicates
                foreach (var supportedRes in _supportedResolutions)
                {
                    // Sizes are compared without refresh rate, so only the first listed mode of
                    // each width and height is kept.
                    if (supportedRes.width == res.width && supportedRes.height == res.height)
                    {
                        allowedResolutions = false;
                        break;
                    }
                }

                if (res.height > _maxRezHeight)
                {
                    _maxRezHeight = res.height;
                    _maxRezRefresh = res.refreshRate;
                }
                if (allowedResolutions)
                {
                    _supportedResolutions.Add(res);
                }
            }

            // When no kept entry reaches the tallest height, a 16:9 entry of that height is
            // appended: a 1280 × 1024 maximum gives RoundToInt(1024 × 16/9) = 1820, so 1820 × 1024
            // is added.
            if (!IsMaxHeightResolutionSupported(_maxRezHeight, _supportedResolutions))
            {
                int width = Mathf.RoundToInt(_maxRezHeight * _supportedAspects[0]);
                _supportedResolutions.Add(new Resolution()
                    {height = _maxRezHeight, width = width, refreshRate = _maxRezRefresh});
            }
        }
        
        /// <summary>
        /// Only entries at least _maxRezHeight tall compete; height wins, then width breaks ties.
        /// With an empty list, as before Init, the index stays -1 and nothing is applied.
        /// </summary>
        public void SetMaxResolution()
        {
            Resolution maxResolution = new Resolution();
            int maxResIndex = -1;
            for (int i = 0; i < _supportedResolutions.Count; ++i)
            {
                Resolution res = _supportedResolutions[i];
                if (res.height >= _maxRezHeight)
                {
                    if (maxResolution.height < res.height)
                    {
                        maxResolution = res;
                        maxResIndex = i;
                    }
                    else if (maxResolution.height == res.height)
                    {
                        if (maxResolution.width < res.width)
                        {
                            maxResolution = res;
                            maxResIndex = i;
                        }
                    }
                    
                }
            }

            if (maxResIndex >= 0)
            {
                SetResolution(maxResIndex);
            }
        }

        /// <summary>
        /// The index must be valid for _supportedResolutions or the list indexer throws. The
        /// current refresh rate and full-screen mode are kept, and nothing is applied when the size
        /// already matches the screen.
        /// </summary>
        public void SetResolution(int index)
        {
            FullScreenMode mode = Screen.fullScreenMode;
            int oldWidth = Screen.width;
            int oldHeight = Screen.height;
            int oldRefresh = Screen.currentResolution.refreshRate;
            Resolution res = GetResolution(index);
            int width = res.width;
            int height = res.height;
            if (oldWidth != width || oldHeight != height)
            {
                Screen.SetResolution(width, height, mode, oldRefresh); //Set to desired resolution.
                Modified = true;
            }
        }

        public Resolution GetResolution(int index)
        {
            return _supportedResolutions[index];
        }

        /// <summary>
        /// Produces text such as "1920 × 1080 (16:9)"; sizes matching neither aspect get no suffix.
        /// </summary>
        internal string GetResolutionName(int i)
        {
            Resolution res = GetResolution(i);
            return string.Format("{0} × {1} {2}", res.width, res.height, GetAspectString(res.width, res.height));
        }

        /// <summary>
        /// Relies on (int)Aspect.AR_16x9 and (int)Aspect.AR_16x10 being the positions of 16/9 and
        /// 16/10 in _supportedAspects. An appended 1820 × 1024 entry gives 1.77734, within the
        /// threshold of 1.77778, so it is labelled (16:9).
        /// </summary>
        private string GetAspectString(int width, int height)
        {
            float aspect = (float)width / height;
            if (Mathf.Abs(_supportedAspects[(int)Aspect.AR_16x9] - aspect) <= AspectComparisonThreshold)
            {
                return "(16:9)";
            }

            if (Mathf.Abs(_supportedAspects[(int)Aspect.AR_16x10] - aspect) <= AspectComparisonThreshold)
            {
                return "(16:10)";
            }
            
            return string.Empty;
        }
        
        /// <summary>
        /// Compares the live window size with the list; returns -1 when the window is at a size
        /// that was filtered out.
        /// </summary>
        internal int GetCurrentResolutionIndex()
        {
            for (int i = 0; i < _supportedResolutions.Count; ++i)
            {
                Resolution res = _supportedResolutions[i];
                if (Screen.width == res.width && Screen.height == res.height)
                {
                    return i;
                }
            }
            
            return -1; // not found
        }

        internal int GetResolutionCount()
        {
            return _supportedResolutions.Count;
        }
        
        
        private bool IsMaxHeightResolutionSupported(int maxHeight, List<Resolution> resolutions)
        {
            foreach (Resolution res in resolutions)
            {
                if (res.height >= maxHeight)
                {
                    return true;
                }
            }

            return false;
        }

        private Resolution[] _defaultResolutions = new[]
        {
            new Resolution{width = 1280, height = 720},
            new Resolution{width = 1920, height = 1080},
            new Resolution{width = 2560, height = 1440},
            new Resolution{width = 3840, height = 2160}
        };

        private List<Resolution> _supportedResolutions = new List<Resolution>();
    }
}
