/*
 * Lists every localization language as a menu item shown with that language's own name and fonts,
 * with the current language highlighted. Selecting an item applies the highlighted language if it
 * exists, stores it in settings and goes back. Settings are written to storage when the screen
 * hides.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Welbelor.UI
{
	public class LanguageChangeScreen : UIScreen
	{
		[SerializeField] private UIMenuListControl _menuControl;

		private List<string> _allLanguages;

		private UIMenuModel _menu;

		private void Start()
		{
			// The menu is built once in Start rather than on each Show, so the initial highlight
			// reflects the language active at that time.
			PopulateMenu();
		}

		private void PopulateMenu()
		{
			_menu = new UIMenuModel();
			_allLanguages = LocalizationManager.GetAllLanguages();
			int index = 0;
			for (int i = 0; i < _allLanguages.Count; i++)
			{
				// Menu indices match _allLanguages indices, and OnLanguageSelected relies on this
				// to map the highlight back to a language.
				string language = _allLanguages[i];
				if (language == LocalizationManager.CurrentLanguage)
				{
					index = i;
				}

				// The name and both fonts are looked up in that language itself, so each entry
				// renders in its own script.
				string languageName = LocalizationManager.GetTermTranslation("language_name", true, 0, true, false, null,
					language);
				TMP_FontAsset mainFont =
					LocalizationManager.GetTranslatedObject<TMP_FontAsset>(
						LocalizationManager.GetTranslation("font.main", true, 0, true, false, null, language));
				TMP_FontAsset boldFont =
					LocalizationManager.GetTranslatedObject<TMP_FontAsset>(
						LocalizationManager.GetTranslation("font.bold", true, 0, true, false, null, language));
				_menu.Add(new UILanguageChangeItem(language, languageName, mainFont, boldFont,
					OnLanguageSelected));
			}

			_menuControl.SetMenu(_menu);
			_menuControl.SetHighlightedItem(index);
		}

		public override void UpdateScreen()
		{
			base.UpdateScreen();
			if (_menuControl.UpdateMenu())
			{
				UIInput.Consume();
			}
		}

		private void OnLanguageSelected()
		{
			// The highlighted index picks the language, since the callback receives no item.
			string language = _allLanguages[_menu.HighlightedItemIndex];
			if (LocalizationManager.HasLanguage(language))
			{
				LocalizationManager.CurrentLanguage = language;
				Globals.instance.settingsManager.SetLanguage(language);
			}

			UI.GoBack();
		}

		public override void Hide()
		{
			base.Hide();
			Globals.instance.settingsManager.SaveIfModified();
		}
	}
}
