/*
 * Sets an Image's sprite from the global platform image lookup for _type, at Start and on each
 * SetType call. A null sprite keeps the current one. The debug methods take the sprite from a
 * supplied set, and DebugClear applies the global lookup again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIPlatformConditionalImage : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private PlatformImageType _type;

        private void Start()
        {
            UpdateImage();
        }

        public void SetType(PlatformImageType type)
        {
            _type = type;
            UpdateImage();
        }

        private void UpdateImage()
        {
            var sprite = Globals.uiManager.PlatformImages.GetSprite(_type);
            if (sprite != null)
            {
                _image.sprite = sprite;
            }
        }

        public void DebugTestPopulate(PlatformImageSet platformImageSet)
        {
            var sprite = platformImageSet.GetSprite(_type);
            if (sprite != null)
            {
                _image.sprite = sprite;
            }
        }

        public void DebugClear()
        {
            UpdateImage();
        }
    }
}
