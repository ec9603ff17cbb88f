/*
 * Builds and drives one visible menu list from a UIMenuModel. SetMenu returns the previous rows to
 * an object pool, then creates one control per model item from a prefab picked by item type, so
 * _options stays index-aligned with the model's Items. UpdateMenu offers one input event to the
 * highlighted item, otherwise handles cancel and direction keys itself, then syncs the indicator
 * and lock states. Backslash-separated Id paths let callers save and restore the highlight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welbelor.UI
{
	public class UIMenuListControl : MonoBehaviour, IMenuControl
	{
        private enum Mode
        {
            Vertical,
            Horizontal
        }

        [SerializeField] private Mode _mode;
        [SerializeField] private UIMenuHighlightIndicator _highlightIndicator;
        [SerializeField] private UIMenuListAudio _menuAudio;
        
        /// <summary>
        /// When set, the indicator appears only while the highlighted item is being modified; this
        /// takes precedence over _hideIndicatorOnModified.
        /// </summary>
        [SerializeField] private bool _showIndicatorOnModified;
        [SerializeField] private bool _hideIndicatorOnModified;
        /// <summary>
        /// While the highlighted item is being modified, every other item is locked.
        /// </summary>
        [SerializeField] private bool _lockOthersOnModified;

		[SerializeField] private RectTransform _itemRoot;
		[SerializeField] private RectTransform _deactivatedItemRoot;
		[SerializeField, InstantiateButton("_itemRoot")] private UIMenuItemControl _defaultItemPrefab;
		[SerializeField, InstantiateButton("_itemRoot")] private UIMenuItemControl _toggleItemPrefab;
		[SerializeField, InstantiateButton("_itemRoot")] private UIMenuProgressBarControl _floatItemPrefab;
		[SerializeField, InstantiateButton("_itemRoot")] private UIOptionsSliderControl _enumItemPrefab;
		[SerializeField, InstantiateButton("_itemRoot")] private UIMenuKeyMappingControl _keyMappingItemPrefab;
        [SerializeField, InstantiateButton("_itemRoot")] private RectTransform _spacePrefab;
    
		[HideInInspector, SerializeField] private List<string> _referenceTexts;

		private UIMenuModel _menu;
		private ObjectPool _itemPool;
		private List<UIMenuItemControl> _options;

		public int HighlightedItemIndex => _menu?.HighlightedItemIndex ?? -1;

		public UIMenuModel CurrentMenuModel => _menu;

        public event Action<bool> OnTryChangeHighlightedItem;
        public event Action OnEnterSubmenu;
        public event Action OnExitSubmenu;
        public event Action OnExitMenu;

        #region UNITY METHODS

		/// <summary>
		/// The pool and list are created here, so SetMenu cannot run before Awake.
		/// </summary>
		private void Awake()
		{
			_itemPool = new ObjectPool(_deactivatedItemRoot);
			_options = new List<UIMenuItemControl>();
		}

        private void Start()
        {
            if(_menuAudio != null)
            {
                _menuAudio.Hook(this);
            }
        }
        #endregion

        #region PUBLIC

        public bool UpdateMenu()
        {
			var inputEvent = UIInput.GetInputEvent();
			bool inputProcessed = _menu.ProcessInput(inputEvent);

			// Cancel goes to the parent menu only when the item did not consume it; at the root it
			// stays unprocessed.
			if (!inputProcessed)
			{
				if (inputEvent == UIInput.InputEvent.Cancel && _menu.Parent != null)
				{
					OpenParentMenu();
					inputProcessed = true;
				}
				else if(CheckMoveToPrevious(inputEvent))
				{
					_menu.HighlightPrevious();
					inputProcessed = true;
				}
				else if(CheckMoveToNext(inputEvent))
				{
					_menu.HighlightNext();
					inputProcessed = true;
				}
			}

			// Runs whether or not input was processed, so model changes made elsewhere still reach
			// the indicator.
			RefreshIndicator();

			return inputProcessed;
		}

		public void SetMenu(UIMenuModel menu)
		{
            // Tells the old menu's items it is closing and stops relaying its highlight events
            // before switching.
            if(_menu != null)
            {
				_menu?.NotifyClosed();
				_menu.OnTryChangingHighlightedItem -= HandleTryChangingHighlightedItem;
			}

			_menu = menu;
			_menu.OnTryChangingHighlightedItem += HandleTryChangingHighlightedItem;

            // Walks the children from the end so that removing one does not shift indices still to
            // be visited; the highlight indicator shares this root and is kept.
            for (int i = _itemRoot.childCount - 1; i >= 0; i--)
			{
				Transform child = _itemRoot.GetChild(i);

				if (_highlightIndicator == null || child != _highlightIndicator.transform)
				{
					_itemPool.Destroy(child.gameObject);
				}
			}

			_options.Clear();
			// The controls were rebuilt, so the indicator must be placed again on the next refresh.
			_lastHighlightedIndex = -1;
			foreach (var item in menu.Items)
			{
				if(item.Space > 0)
				{
					// A spacer is stretched vertically by item.Space and placed before its item;
					// spacers stay out of _options, which keeps it aligned with menu.Items.
					var space = _itemPool.Instantiate(_spacePrefab, _itemRoot);
					space.localScale = new Vector3(1, item.Space, 1);
				}

                // The first matching type check wins, and anything unmatched uses the default
                // prefab.
                if (item is UIToggleItem)
                {
					AddItem(_toggleItemPrefab, item);
                }
                else if(item is UIFloatItem)
                {
					AddItem(_floatItemPrefab, item);
                }
				else if(item is UIEnumItem)
                {
					AddItem(_enumItemPrefab, item);
                }
				else if(item is UIKeyMappingItem)
                {
					AddItem(_keyMappingItemPrefab, item);
                }
                else
                {
					AddItem(_defaultItemPrefab, item);
                }

				if (item is UIMenuLinkItem nItem)
				{
					SetupNavigationItem(nItem);
				}
			}

			// Forces layout now so row positions are valid for the indicator and for scrolling in
			// the same frame.
			Canvas.ForceUpdateCanvases();
		}

		private void HandleTryChangingHighlightedItem(bool changed)
		{
			OnTryChangeHighlightedItem?.Invoke(changed);
		}

		public void ShowCurrentAsModified(bool modified = true)
        {
			_menu.HighlightedItem.SetModifiedState(modified);
        }

		public bool SetHighlightedItem(string path)
		{
			if(string.IsNullOrEmpty(path) || _menu == null)
			{
				return false;
			}

			// Example: Options\Audio\Volume highlights the Options link in the root menu and
			// enters its target. It then highlights Audio there, enters that target and shows that
			// menu with Volume highlighted. A middle step that is not a link leaves the search in
			// the current menu.
			var steps = path.Split('\\');
			var menu = _menu.GetRootMenu();
			UIMenuItem item = null;

			for(int i = 0; i < steps.Length; i++)
			{
				item = menu.GetItem(steps[i]);

				if(item == null)
				{
					// An unknown Id returns false without rebuilding the list, though links
					// highlighted on earlier steps stay highlighted in their models.
					return false;
				}
				else if(i < steps.Length - 1)
				{
					if (item is UIMenuLinkItem nItem)
					{
						menu.SetHighlightedItem(nItem);
						menu = nItem.Target;
					}
				}
			}

			if(item != null)
			{
				SetMenu(menu);
				menu.SetHighlightedItem(item);
                RefreshIndicator();
				return true;
			}
            else
            {
				return false;
            }
		}

		public void SetHighlightedItem(int index)
		{
			_menu.SetHighlightedItem(index);
			RefreshIndicator();
		}

		/// <summary>
		/// Produces the format SetHighlightedItem(string) reads: the bare item Id in the root menu,
		/// or a path such as Options\Audio\Volume in a nested one.
		/// </summary>
		public string GetSelectedItemPath()
		{
            if(_menu.Parent == null)
            {
				return _menu.HighlightedItem.Id;
            }
            else
            {
				return _menu.GetPath() + '\\' + _menu.HighlightedItem.Id;
            }
		}

		public void OpenParentMenu()
        {
			// Fires even at the root, where OnExitMenu follows.
			OnExitSubmenu?.Invoke();

			if(_menu?.Parent == null)
            {
                OnExitMenu?.Invoke();
                return;
            }

			SetMenu(_menu.Parent);
			// Re-applies the index the parent model still holds; RefreshIndicator sees it as
			// changed because SetMenu reset _lastHighlightedIndex.
			SetHighlightedItem(_menu.HighlightedItemIndex);
        }

		#endregion

		public void SetupNavigationItem(UIMenuLinkItem item)
		{
			// Forward links open their target with the first item highlighted; back links act like
			// cancel.
			if(!item.IsBackNavigation)
			{
				item.OnSelected = ()=>
				{
					OnEnterSubmenu?.Invoke();
					SetMenu(item.Target);
					SetHighlightedItem(0);
				};
			}
			else
			{
				item.OnSelected = OpenParentMenu;
			}
		}

		/// <summary>
		/// A linear search by model reference that returns null when the item has no control in the
		/// current list.
		/// </summary>
		public UIMenuItemControl GetControl(UIMenuItem item)
        {
			foreach(var optionControl in _options)
            {
				if(optionControl.ItemModel == item)
                {
					return optionControl;
                }
            }

			return null;
        }

		public UIMenuItemControl GetHighlightedControl()
		{
			// Relies on _options being index-aligned with the model's Items.
			return _options[_menu.HighlightedItemIndex];
		}

		#region INTERNAL

		private void RefreshIndicator()
        {
			// The indicator moves only when the index has changed since the last refresh.
			if(_menu.HighlightedItemIndex != _lastHighlightedIndex)
            {
				MoveHighlightedItemIndicator(_menu.HighlightedItemIndex);
				_lastHighlightedIndex = _menu.HighlightedItemIndex;
			}

			if(_showIndicatorOnModified && _highlightIndicator != null)
			{
				if (_menu.HighlightedItem.IsBeingModified && !_highlightIndicator.IsHighlighting)
				{
					_highlightIndicator.ShowFocusOn(_options[_menu.HighlightedItemIndex]);
				}
				else if (!_menu.HighlightedItem.IsBeingModified && _highlightIndicator.IsHighlighting)
				{
					_highlightIndicator.RemoveFocus();
				}
			}
			else if(_hideIndicatorOnModified && _highlightIndicator != null)
            {
				// Hide mode: the indicator is hidden while the item is modified and restored
				// afterward.
				if(_menu.HighlightedItem.IsBeingModified && _highlightIndicator.IsHighlighting)
                {
					_highlightIndicator.RemoveFocus();
				}
				else if(!_menu.HighlightedItem.IsBeingModified && !_highlightIndicator.IsHighlighting)
                {
					_highlightIndicator.ShowFocusOn(_options[_menu.HighlightedItemIndex]);
				}
			}

			if(_lockOthersOnModified)
            {
				bool lockedByHighlighted = _menu.HighlightedItem.IsBeingModified;

				foreach(var item in _menu.Items)
                {
					// The item being modified keeps its state; the rest are locked while it is
					// modified and unlocked otherwise.
					if(!item.IsBeingModified)
						item.SetLockedState(lockedByHighlighted);
                }
            } 
		}

		private void MoveHighlightedItemIndicator(int index)
        {
            // In show-on-modified mode the modified-state checks in RefreshIndicator decide
            // visibility, so moving is skipped here.
            if (_highlightIndicator != null && !_showIndicatorOnModified)
            {
                _highlightIndicator.ShowFocusOn(_options[index]);
			}
		}

		private void AddItem(UIMenuItemControl prefab, UIMenuItem item)
		{
			var control = _itemPool.Instantiate(prefab, _itemRoot);
			control.SetItem(item);
			control.HookAudio(_menuAudio);
			_options.Add(control);
		}

		internal void FadeOutLongWidthItems(float maxX)
		{
			foreach(var control in _options)
			{
				control.FadeOutIfLongWidth(maxX);
			}
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so each mode checks only its own axis: Left in
		/// horizontal mode, Up in vertical mode.
		/// </summary>
		private bool CheckMoveToPrevious(UIInput.InputEvent evt) =>
			_mode == Mode.Horizontal && evt == UIInput.InputEvent.Left
			|| _mode == Mode.Vertical && evt == UIInput.InputEvent.Up;

		private bool CheckMoveToNext(UIInput.InputEvent evt) =>
			_mode == Mode.Horizontal && evt == UIInput.InputEvent.Right
			|| _mode == Mode.Vertical && evt == UIInput.InputEvent.Down;

		/// <summary>
		/// -1 matches no real index, so the first refresh after construction or SetMenu treats the
		/// index as changed.
		/// </summary>
		int _lastHighlightedIndex = -1;

		#endregion
	}
}
