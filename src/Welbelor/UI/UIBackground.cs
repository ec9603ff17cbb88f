/*
 * At Start, sets a background image's colour and optional sprite from the current universe type
 * given by the warp manager. Other screens can toggle the mask and the image's visibility.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIBackground : MonoBehaviour
    {
        [SerializeField] private Mask _mask;
        [SerializeField] private WorldBackgroundVisuals[] _visualsPerWorld;
        [SerializeField] private Image _targetImage;

        private void Start()
        {
            // Without a current universe, the inspector's colour and sprite are kept.
            var _currentUniverse = Globals.warpManager.GetCurrentUniverse();
            if(_currentUniverse == null)
            {
                return;
            }

            // The first entry whose World matches wins. Its colour is always applied, but the
            // sprite is replaced only when the entry has one.
            foreach(var visuals in _visualsPerWorld)
            {
                if(visuals.World == _currentUniverse.type)
                {
                    _targetImage.color = visuals.Color;
                    if(visuals.Texture != null)
                    {
                        _targetImage.sprite = visuals.Texture;
                    }
                    break;
                }
            }
        }

        public void MaskBackground(bool enabled)
        {
            // The mask is optional; without one this does nothing.
            if (_mask != null)
            {
                _mask.enabled = enabled;
            }
        }

        public void SetVisible(bool visible)
        {
            _targetImage.enabled = visible;
        }

        /// <summary>
        /// One inspector entry per universe type, holding the colour and sprite to apply.
        /// </summary>
        [System.Serializable]
        private class WorldBackgroundVisuals
        {
            public global::OrbAbility.OrbAbilityTypes World;
            public Color Color;
            public Sprite Texture;
        }
    }
}
