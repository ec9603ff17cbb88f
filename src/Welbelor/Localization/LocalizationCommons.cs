/*
 * Stores the chosen language id in memory only and returns text keys unchanged, so callers get the
 * key itself back; the constants are keys for common menu strings.
 */
using UnityEngine;

namespace Welbelor.Localization
{
    public class LocalizationCommons
    {
        private string _currentLanguageTEMP;
        
        public const string YES = "general.yes";
        public const string NO = "general.no";
        public const string BACK = "menu.back";
        
        public string GetCurrentLanguage()
        {
            return _currentLanguageTEMP;
        }

        public void SwitchLanguage(string languageId)
        {
            _currentLanguageTEMP = languageId;
        }

        public string GetText(string key)
        {
            return key;
        }
    }
}
