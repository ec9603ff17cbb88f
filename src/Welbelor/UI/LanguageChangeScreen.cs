using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Welbelor.UI
{
	/// <summary>
	/// Language list built once in Start, so languages added later are not shown until the screen
	/// is recreated.
	/// </summary>
	public class LanguageChangeScreen : UIScreen
	{
		[SerializeField] private UIMenuListControl _menuControl;

		private List<string> _allLanguages;

		private UIMenuModel _menu;

		private void Start()
		{
			PopulateMenu();
		}

		private void PopulateMenu()
		{
			_menu = new UIMenuModel();
			_allLanguages = LocalizationManager.GetAllLanguages();
			int index = 0;
			for (int i = 0; i < _allLanguages.Count; i++)
			{
				string text = _allLanguages[i];
				if (text == LocalizationManager.CurrentLanguage)
				{
					index = i;
				}

				// Each entry shows its own language name and fonts, so it is readable whatever the
				// current language is.
				string text2 = LocalizationManager.GetTermTranslation("language_name", true, 0, true, false, null,
					text);
				TMP_FontAsset translatedObject =
					LocalizationManager.GetTranslatedObject<TMP_FontAsset>(
						LocalizationManager.GetTranslation("font.main", true, 0, true, false, null, text));
				TMP_FontAsset translatedObject2 =
					LocalizationManager.GetTranslatedObject<TMP_FontAsset>(
						LocalizationManager.GetTranslation("font.bold", true, 0, true, false, null, text));
				_menu.Add(new UILanguageChangeItem(text, text2, translatedObject, translatedObject2,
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
			// Menu indices match _allLanguages because every language adds exactly one item.
			string text = _allLanguages[_menu.HighlightedItemIndex];
			if (LocalizationManager.HasLanguage(text))
			{
				LocalizationManager.CurrentLanguage = text;
				Globals.instance.settingsManager.SetLanguage(text);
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
