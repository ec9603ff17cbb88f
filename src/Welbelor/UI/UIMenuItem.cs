/*
 * Base model for one menu entry, holding its id, display text and layout hints. Select input
 * becomes the OnSelected callback. Highlight, modified and locked changes are pushed to listeners
 * through the Action<bool> fields; only modified and locked are also stored. ProcessInput tells
 * the caller whether an event was consumed, and subclasses override it, Select and OnMenuClosed to
 * add behaviour.
 */
using System;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIMenuItem
    {
        public string Text;
        public float Space;
        public UIMenuItemControl CustomPrefab;
        public bool IgnoreContentSize;
        public Action OnSelected;
        public Action<bool> OnHighlightStateChanged;
        public Action<bool> OnModifiedStateChanged;
        public Action<bool> OnLockedStateChanged;

        public string Id { get; private set; }
        
        public bool Locked { get; set; }
        public bool IsBeingModified { get; private set; }

        public UIMenuItem(string id, string text)
        {
            Text = text;
            Id = id;
        }

        public UIMenuItem(string id, string text, Action onSelected) : this(id, text)
        {
            OnSelected = onSelected;
        }

        /// <summary>
        /// Only Select is handled here; every other event returns false so the caller can handle
        /// it.
        /// </summary>
        public virtual bool ProcessInput(UIInput.InputEvent evt)
        {
            if (evt == UIInput.InputEvent.Select)
            {
                Select();
                return true;
            }

            return false;
        }

        public virtual void OnMenuClosed()
        {
            
        }
        
        protected virtual void Select()
        {
            OnSelected?.Invoke();
        }

        public void SetHighlightState(bool highlighted)
        {
            OnHighlightStateChanged?.Invoke(highlighted);
        }

        /// <summary>
        /// The property is set before listeners run, so handlers that read IsBeingModified see the
        /// new value.
        /// </summary>
        public void SetModifiedState(bool modified)
        {
            IsBeingModified = modified;
            OnModifiedStateChanged?.Invoke(modified);
        }

        public void SetLockedState(bool locked)
        {
            Locked = locked;
            OnLockedStateChanged?.Invoke(locked);
        }
    }
}
