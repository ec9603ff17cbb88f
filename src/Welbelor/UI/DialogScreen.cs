/*
 * Presents a two-option yes/no dialog whose text and result callback come from its Data. Choosing
 * an option reports true for yes and false for no, then either closes the dialog or locks it so it
 * keeps swallowing input.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Welbelor.UI
{
	public class DialogScreen : UIScreen
	{
		[SerializeField] private TextMeshProUGUI _mainText;

		[SerializeField] private Localize _localize;

		[SerializeField] private UIMenuListControl _menuControl;

		private int _selectedOption;

		private Data _screenData;

		private bool _lock;


		public override void Show(UIData data)
		{
			base.Show(data);
			// Without Data the base screen is still shown, but no menu is built.
			_screenData = data as Data;
			if (_screenData == null)
			{
				return;
			}

			UIMenuModel uIMenuModel = new UIMenuModel();
			uIMenuModel.AllowWrapAround = false;
			// The no item is added first, so highlighting index 0 starts on no. The delegates pass
			// 0 for yes and 1 for no, and HandleOptionSelected turns index 0 into true.
			uIMenuModel.Add(new UIMenuItem("option1", "general.no", delegate { HandleOptionSelected(1); }));
			uIMenuModel.Add(new UIMenuItem("option2", "general.yes", delegate { HandleOptionSelected(0); }));
			if (_localize != null)
			{
				_localize.SetTerm(_screenData.Text);
			}
			else
			{
				_mainText.text = _screenData.Text;
			}

			_menuControl.SetMenu(uIMenuModel);
			_menuControl.SetHighlightedItem(0);
		}

		public override void UpdateScreen()
		{
			base.UpdateScreen();
			// Once locked after a non-closing choice, the dialog skips its menu and consumes all
			// input until it is closed from elsewhere.
			if (_lock)
			{
				UIInput.Consume();
			}
			else if (_menuControl.UpdateMenu())
			{
				UIInput.Consume();
			}
		}

		private void HandleOptionSelected(int index)
		{
			_screenData.OnOptionSelected(index == 0);
			if (_screenData.AutoClose)
			{
				UI.GoBack();
				return;
			}

			_lock = true;
		}

		public class Data : UIData
		{
			public string Text;

			public Action<bool> OnOptionSelected;

			/// <summary>
			/// When false, the callback has to close the dialog itself, as LoadStateScreen does
			/// with UI.GoBack.
			/// </summary>
			public bool AutoClose = true;
		}
	}
}
