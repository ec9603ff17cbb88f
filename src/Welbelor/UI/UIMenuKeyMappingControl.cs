/*
 * Shows a key mapping row: the base item text plus the name of the first bound key. While the
 * mapping listens for a new binding, the key name is replaced by an editing placeholder. Update
 * polls the mapping each frame and uses _wasListeningForBinding and _needsRefresh to act once on
 * entering and once on leaving the listening state.
 */
using TMPro;
using UnityEngine;

namespace Welbelor.UI
{
	public class UIMenuKeyMappingControl : UIMenuItemControl
	{
		[SerializeField] private string _editingString = "--";
		[SerializeField] private TextMeshProUGUI _keyText;
		[SerializeField] private GameObject _editingGameObject;
		[SerializeField] private bool _localizeEditString;

		private UIKeyMappingItem _itemModel;
		private bool _needsRefresh;
		private bool _wasListeningForBinding;

		public override void SetItem(UIMenuItem item)
		{
			base.SetItem(item);
			_itemModel = item as UIKeyMappingItem;

			RefreshText();
			_needsRefresh = false;
			// Removing the handler before adding it keeps one subscription when the same item is
			// set again.
			_itemModel.Mapping.OnBindingsChanged -= RefreshText;
			_itemModel.Mapping.OnBindingsChanged += RefreshText;

			if(_editingGameObject)
			{
				_editingGameObject.SetActive(false);
			}
		}

		private void RefreshText()
		{
			_needsRefresh = true;

			if(Audio)
			{
				Audio.HandleItemValueModified();
			}

			// An empty binding list shows blank text; otherwise only the first binding is
			// displayed.
			if(_itemModel.Mapping.Bindings.Count == 0)
			{
				_keyText.text = string.Empty;
			}
			else
			{
				_keyText.text = _itemModel.Mapping.Bindings[0].Name;
			}
		}

		private void Update()
		{
			if (!_wasListeningForBinding && _itemModel.Mapping.IsListeningForBinding)
			{
				if(_editingGameObject)
				{
					_editingGameObject.SetActive(true);
				}

				_keyText.text = _editingString;
				_needsRefresh = true;
				_wasListeningForBinding = true;

				if(Audio)
				{
					Audio.HandleEnterSubmenu();
				}
			}
			else if (_needsRefresh && !_itemModel.Mapping.IsListeningForBinding)
			{
				_wasListeningForBinding = false;

				if (_editingGameObject)
				{
					_editingGameObject.SetActive(false);
				}

				RefreshText();
				_needsRefresh = false;
			}
		}
	}
}
