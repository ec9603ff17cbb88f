/*
 * Holds one menu level: its items, the highlighted item and index, and a Parent link that Add sets
 * on the targets of forward link items, forming a tree. Highlight moves go through
 * OffsetHighlight, which wraps or clamps the index and then calls SetHighlightedItem.
 * SetHighlightedItem switches item highlight states and raises OnTryChangingHighlightedItem. Paths
 * are built from the Ids of the link items that lead to a menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welbelor.UI
{
	public class UIMenuModel
    {
		public List<UIMenuItem> Items = new List<UIMenuItem>();
		public UIMenuModel Parent;
        public bool AllowWrapAround { get; set; } = true;
		public UIMenuItem HighlightedItem { get; set; }
		public int HighlightedItemIndex { get; set; }
        public bool AllowHighlightLockedItems { get; set; }
		public int LastAttemptedOffset { get; private set; }

        private bool _tempLockWrapAround;

        public event Action<bool> OnTryChangingHighlightedItem;

        public void Add(UIMenuItem item)
        {
            // The first added item becomes the highlight, matching HighlightedItemIndex's default
            // of 0.
            if(HighlightedItem == null)
            {
                HighlightedItem = item;
            }

			Items.Add(item);

			if(item is UIMenuLinkItem li && !li.IsBackNavigation)
            {
				li.Target.Parent = this;
            }
        }

		public bool ProcessInput(UIInput.InputEvent evt)
		{
			var handled = false;

			if (HighlightedItem != null)
			{
				handled = HighlightedItem.ProcessInput(evt);
			}

			return handled;
		}

		public bool SetHighlightedItem(int index)
        {
            // A locked target is refused and the highlight stays put; navigation does not skip
            // past it.
            if(!AllowHighlightLockedItems && Items[index].Locked)
            {
				return false;
            }

			// The event still fires when the same index is set again, with changed false.
			bool changed = HighlightedItemIndex != index;

			HighlightedItem?.SetHighlightState(false);
			HighlightedItem = Items[index];
			HighlightedItemIndex = index;
			HighlightedItem?.SetHighlightState(true);
			OnTryChangingHighlightedItem?.Invoke(changed);
			return true;
		}

		public void SetHighlightedItem(UIMenuItem item)
        {
			SetHighlightedItem(Items.IndexOf(item));
		}

        public void NotifyClosed()
        {
            foreach(var item in Items)
            {
				item.OnMenuClosed();
            }
        }

		public void ClearLastOffset()
        {
			LastAttemptedOffset = 0;
        }

		public void HighlightNext()
		{
			// Records the requested direction even when the move is refused or clamped;
			// ClearLastOffset resets it.
			LastAttemptedOffset = 1;
			OffsetHighlight(1);
		}
		public void HighlightPrevious()
		{
			LastAttemptedOffset = -1;
			OffsetHighlight(-1);
		}

		public void LockWrapAround(bool locked)
        {
			_tempLockWrapAround = locked;
        }

		private void OffsetHighlight(int offset)
		{
			int newIndex;

			if (AllowWrapAround && !_tempLockWrapAround)
			{
				// Adding Items.Count keeps the sum non-negative; with 5 items, index 0 minus 1
				// gives 4 and index 4 plus 1 gives 0.
				newIndex = (HighlightedItemIndex + offset + Items.Count) % Items.Count;
			}
			else
			{
				// Without wrapping, a move past either end stays on the end item, and the
				// unchanged index skips SetHighlightedItem.
				newIndex = Mathf.Clamp(HighlightedItemIndex + offset, 0, Items.Count - 1);
			}

			if (newIndex != HighlightedItemIndex)
			{
				SetHighlightedItem(newIndex);
			}
		}

        public UIMenuModel GetRootMenu()
        {
            if(Parent == null)
            {
                return this;
            }
            else
            {
				return Parent.GetRootMenu();
            }
        }

		/// <summary>
		/// A root returns empty, a menu reached through the link Options returns Options, and one
		/// reached from there through Audio returns Options\Audio.
		/// </summary>
		public string GetPath()
		{
            if(Parent == null)
            {
				return string.Empty;
            }

			var thisLink = Parent.GetItemLinkedTo(this);
			var thisId = thisLink.Id;

            if(string.IsNullOrEmpty(Parent.GetPath()))
            {
				return thisId;
            }
			
			return $"{Parent.GetPath()}\\{thisId}";
		}

        private UIMenuLinkItem GetItemLinkedTo(UIMenuModel other)
        {
            foreach(var item in Items)
            {
				if(item is UIMenuLinkItem li && li.Target == other)
                {
					return li;
                }
            }

			return null;
        }

		public UIMenuItem GetItem(string id)
        {
			// The first item with a matching Id wins.
			foreach(var item in Items)
            {
				if(item.Id == id)
                {
					return item;
                }
            }

			return null;
        }
	}
}
