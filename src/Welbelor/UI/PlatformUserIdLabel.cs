/*
 * Shows a platform user id in a TextMeshPro label. Start first calls TryFetchUserId; when that
 * reports false, the game object is deactivated and nothing is loaded. Otherwise a font is
 * requested by address through an Addressables loader and applied on success. OnDestroy clears
 * that loader if one was created. ShowUserId runs the Thai and Arabic text adjusters when their
 * checks match, and GetStringWithSuffix appends a colored rich-text suffix.
 */
using Welbelor.AssetManagement;
using TMPro;
using UnityEngine;
using ArabicSupport;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class PlatformUserIdLabel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Color _suffixColor;
        [SerializeField] private string _fontAddress;

        [SerializeField] private bool _debug;
        [SerializeField, VisibleIf("_debug")] private string _debugId;
        
        private AddressablesAssetLoader<TMP_FontAsset> _fontLoader;

        private void Start()
        {
            if (!TryFetchUserId())
            {
                gameObject.SetActive(false);
                return;
            }

            LoadFont();
        }

        private void OnDestroy()
        {
            // The loader is null when Start deactivated the object before LoadFont ran, so this
            // check skips a loader that was never created.
            if (_fontLoader != null)
                _fontLoader.Clear();
        }

        private void LoadFont()
        {
            _fontLoader = new AddressablesAssetLoader<TMP_FontAsset>();
            _fontLoader.OnSuccess += HandleFontAssetLoaded;
            _fontLoader.OnFailure += HandleFontAssetFailed;
            _fontLoader.LoadAsset(_fontAddress);
        }

        private void HandleFontAssetFailed()
        {
        }

        private void HandleFontAssetLoaded(TMP_FontAsset obj)
        {
            // A null asset leaves the label on its current font.
            if (obj != null)
                _text.font = obj;
        }

        private bool TryFetchUserId()
        {
            return false;
        }

        private void ShowUserId(string userId)
        {
            // The Thai adjustment runs first, so its output is the string the Arabic check sees.
            if (ThaiFontAdjuster.IsThaiString(userId))
            {
                userId = ThaiFontAdjuster.Adjust(userId);
            }

            if (IsArabicString(userId))
            {
                userId = ArabicFixer.Fix(userId, false, false);
            }
            
            _text.text = userId;
        }

        private string GetStringWithSuffix(string userId, string suffix)
        {
            // Produces RGBA hex without a leading '#'. For example, opaque red gives FF0000FF, so
            // the tag reads <color=#FF0000FF>.
            string htmlColor = UnityEngine.ColorUtility.ToHtmlStringRGBA(_suffixColor);
            return userId + "<color=#" + htmlColor + ">" + suffix + "</color>";
        }

        private bool IsArabicString(string text)
        {
            // Returns true at the first char in the range 0x0620 to 0x064A inclusive; an empty
            // string returns false.
            for (int i=0; i<text.Length; i++)
            {
                char c = text[i];
                if (c >= 0x0620 && c <= 0x064A)
                    return true;
            }

            return false;
        }
    }
}
