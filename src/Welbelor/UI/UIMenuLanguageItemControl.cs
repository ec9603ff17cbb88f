/*
 * A language choice row that draws its label in that language's own font. It toggles separate
 * graphic sets for the active language, and its anchor can move to an alternate rect while it is
 * current.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Welbelor.UI
{
	public class UIMenuLanguageItemControl : UIMenuItemControl
	{
		[Header("Current language graphics")]
		[SerializeField] private TextMeshProUGUI _currentLanguageText;
		[SerializeField] private RectTransform _alternateAnchor;
		[SerializeField] private GameObject[] _currentGraphics;
		[SerializeField] private GameObject[] _nonCurrentGraphics;

		private bool _isCurrentLanguage;

		/// <summary>
		/// Falls back to the base anchor when no alternate is assigned or the row is not current.
		/// </summary>
		public override RectTransform Anchor => _isCurrentLanguage && _alternateAnchor != null ? _alternateAnchor : base.Anchor;

		public override void SetItem(UIMenuItem item)
		{
			base.SetItem(item);

			if(item is UILanguageChangeItem li)
			{
				var textControl = MainGraphic as TextMeshProUGUI;
				textControl.font = li.Font;

				if(_currentLanguageText != null)
				{
					_currentLanguageText.text = textControl.text;
					_currentLanguageText.font = li.SelectedFont ? li.SelectedFont : textControl.font;
				}
			}

			// The item Id is compared with the active language name held by the localization
			// manager.
			ShowAsCurrentLanguage(ItemModel.Id == LocalizationManager.CurrentLanguage);
		}

		public void ShowAsCurrentLanguage(bool current)
		{
			_isCurrentLanguage = current;

			foreach (var go in _currentGraphics)
			{
				go.SetActive(current);
			}

			foreach(var go in _nonCurrentGraphics)
			{
				go.SetActive(!current);
			}
		}
	}
}
