/*
 * On Start, fills Root with one native-sized image per sprite in the platform sprite set for Type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIPlatformButtonList : MonoBehaviour
    {
        public RectTransform Root;
        public Image Prefab;

        public GameObject Separator;

        public PlatformImageSetType Type;

        private void Start()
        {
            var set = Globals.uiManager.PlatformImages.GetSpriteSet(Type);
            
            for (int i = 0; i < set.Length; i++)
            {
                var sprite = set[i];
                var newImage = Instantiate(Prefab, Root);
                newImage.sprite = sprite;
                newImage.SetNativeSize();
                
                // Separators go only between images; 3 sprites get separators after the first and
                // second.
                if (Separator != null && i < set.Length - 1)
                {
                    Instantiate(Separator, Root);
                }
            }
        }
    }
}
