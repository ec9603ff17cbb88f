/*
 * Arranges a menu model's items around a circle and eases a rotation root so that the highlighted
 * item turns to the angle where the root's zero lies. SetMenu subscribes to the model's highlight
 * event, returns the old item objects to a pool, and places new ones at multiples of a signed
 * angle step. UpdateMenu is polled from outside each frame and routes input in order: cancel to
 * the parent menu, then the model's own handling, then stick direction or up/down stepping. The
 * highlight handler only sets a target rotation and a cursor size bump, which Update eases out
 * every frame. Awake must run and SetPointCount should be called before SetMenu, because SetMenu
 * uses the pool and the item count sets the angle step.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using InControl;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIRadialListControl : MonoBehaviour, IMenuControl
    {
        /// <summary>
        /// Sets the sign of the angle step and which of Up/Down counts as previous or next.
        /// </summary>
        [SerializeField] private Mode _mode;

        [SerializeField] private UIIconItemControl _itemPrefab;

        [SerializeField] private RectTransform _itemRoot;

        [SerializeField] private RectTransform _rotationRoot;

        /// <summary>
        /// Handed to the pool as the parent for pooled, inactive item objects.
        /// </summary>
        [SerializeField] private RectTransform _deactivatedItemRoot;

        [SerializeField] private RectTransform _cursorRoot;

        /// <summary>
        /// Each highlight change sets the cursor to this size, and Update eases it back to the
        /// resting size, so every move gives one pulse.
        /// </summary>
        [SerializeField] private Vector2 _cursorSizeBump;

        /// <summary>
        /// Multiplied by unscaled frame time to give the lerp fraction in Update, so larger values
        /// settle faster; once the product reaches 1 the value snaps.
        /// </summary>
        [SerializeField] private float _rotationSpeed = 1f;

        /// <summary>
        /// How many consecutive menu element can stick together without affecting user input.
        /// </summary>
        [SerializeField] private int _gapSize = 1;

        /// <summary>
        /// When set, SetMenu adds faded placeholder items after the real ones until _itemCount
        /// slots are used.
        /// </summary>
        [SerializeField] private bool _fillUpUntilItemCount;

        [Header("Input")]

        #region Controller rotation speed override

        [SerializeField] private bool _overrideRepeatRate;

        /// <summary>
        /// The repeat rate eases from 0.1 toward this value as the growth curve goes from 0 to 1.
        /// </summary>
        [SerializeField] [VisibleIf(nameof(_overrideRepeatRate))]
        private float _keyRepeatRate = 0.1f;

        /// <summary>
        /// Seconds of held movement that map to curve input 1; for example, with 2 the curve is
        /// read at 0.5 after one second.
        /// </summary>
        [SerializeField] [VisibleIf(nameof(_overrideRepeatRate))]
        private float _timeToReachMaxRotation = 2;

        [SerializeField] [VisibleIf(nameof(_overrideRepeatRate))]
        private AnimationCurve _keyRepeatGrowth;

        #endregion

        #region Stick direct spin

        /// <summary>
        /// Only relevant for controller input. Detects stick direction in live to select corresponding list item.
        /// </summary>
        [SerializeField]
        private bool _useJoystickDirectSpin;

        #endregion

        /// <summary>
        /// Kept in creation order, so index i is menu item i for the real items, followed by any
        /// placeholders; the highlight handler indexes it with the model's highlighted index.
        /// </summary>
        private List<UIMenuItemControl> _options;

        private Quaternion _targetRotation;

        private Vector2 _defaultCursorSize;

        private int _itemCount;

        private ObjectPool _itemPool;

        private UIMenuModel _menu;

        /// <summary>
        /// Realtime of the last step; after more than a second without one, the model's last
        /// attempted offset is cleared.
        /// </summary>
        private float _lastOffsetAttemptTime;

        /// <summary>
        /// -1 while no menu has been set.
        /// </summary>
        public int HighlightedItemIndex => _menu?.HighlightedItemIndex ?? -1;

        public UIMenuModel CurrentMenuModel => _menu;

        /// <summary>
        /// Realtime of the latest fresh press, meaning a step taken with repeat count 0; it is the
        /// zero point for repeat acceleration.
        /// </summary>
        private float _movementStartTime;

        private void Awake()
        {
            _itemPool = new ObjectPool(_deactivatedItemRoot);

            _options = new List<UIMenuItemControl>();
        }

        /// <summary>
        /// Snaps both rotation and cursor size with no easing, so the first frame does not visibly
        /// swing.
        /// </summary>
        private void Start()
        {
            //We first set the rotation to the target rotation at the start.
            ForceSetRotation();
        }

        private void OnDisable()
        {
            // UpdateMenu overrides the shared key repeat rate, so it is restored here to keep
            // other screens from inheriting it.
            if (_overrideRepeatRate)
                UIInput.ResetKeyRepeatRate();
        }

        /// <summary>
        /// Only stores the count; items already placed keep their angles until the next SetMenu.
        /// </summary>
        public void SetPointCount(int totalItems)
        {
            _itemCount = totalItems;
        }

        /// <summary>
        /// Rebuild menu from model.
        /// </summary>
        /// <param name="menu"></param>
        public void SetMenu(UIMenuModel menu)
        {
            bool firstMenu = _menu == null;

            // Unsubscribes the old model so its highlight changes no longer move this control.
            if (_menu != null)
                _menu.OnTryChangingHighlightedItem -= HandleTryChangingHighlightedItem;

            _menu = menu;
            _menu.OnTryChangingHighlightedItem += HandleTryChangingHighlightedItem;

            // The cursor's size at the first menu setup is taken as its resting size; later menus
            // keep it, so a running pulse is never stored as the resting size.
            if (firstMenu)
                _defaultCursorSize = _cursorRoot.sizeDelta;

            // Walks backwards so the indices of children not yet visited stay valid if the pool
            // moves a child out of _itemRoot.
            for (int i = _itemRoot.childCount - 1; i >= 0; i--)
            {
                Transform child = _itemRoot.GetChild(i);
                _itemPool.Destroy(child.gameObject);
            }

            _options.Clear();

            float angleStep = GetAngleStep();

            for (int i = 0; i < menu.Items.Count; i++)
            {
                UIMenuItem item = menu.Items[i];

                // An item's own prefab wins; otherwise the shared prefab is used.
                var itemControl = AddItem(item.CustomPrefab != null ? item.CustomPrefab : _itemPrefab, item);
                // For example, with a 45° step the item at index 2 sits at 90°.
                itemControl.transform.localRotation = Quaternion.Euler(0, 0, i * angleStep);
            }

            if (_fillUpUntilItemCount)
            {
                // Runs only while the real items number fewer than _itemCount.
                for (int i = menu.Items.Count; i < _itemCount; i++)
                {
                    var empty = AddItem(_itemPrefab, null);

                    empty.transform.localRotation = Quaternion.Euler(0, 0, i * angleStep);

                    // Lowers the first child Image's alpha to 0.2 to mark an empty slot.
                    var tmp = empty.GetComponentInChildren<UnityEngine.UI.Image>().color;
                    tmp.a = 0.2f;
                    empty.GetComponentInChildren<UnityEngine.UI.Image>().color = tmp;
                }
            }
        }

        /// <summary>
        /// A null item is allowed for placeholders; then the name gets no id suffix, because
        /// concatenating a null string adds nothing.
        /// </summary>
        private T AddItem<T>(T prefab, UIMenuItem item) where T : UIMenuItemControl
        {
            var itemControl = _itemPool.Instantiate(prefab, _itemRoot);
            itemControl.SetItem(item);
            itemControl.name = prefab.name + item?.Id;

            _options.Add(itemControl);

            return itemControl;
        }

        /// <summary>
        /// Returns true when this frame's input was used, either for navigation or by the model.
        /// </summary>
        public bool UpdateMenu()
        {
            var inputEvent = UIInput.GetInputEvent();

            // On a root menu Cancel is not handled here and passes on to the model's ProcessInput.
            if (inputEvent == UIInput.InputEvent.Cancel
                && _menu.Parent != null
               )
            {
                SetMenu(_menu.Parent);
                return true;
            }

            bool processed = _menu.ProcessInput(inputEvent);

            if (processed)
                return true;

            // Direct spin applies only when the last Move input came from a device binding;
            // keyboard input uses stepping even when the flag is set.
            if (_useJoystickDirectSpin
                && PlayerInput.MenuActions.Move.LastInputType ==
                BindingSourceType.DeviceBindingSource)
            {
                if (PlayerInput.MenuActions.Move.HasChanged)
                {
                    // Converts the stick angle to the ring's angle; for example, a Move angle of
                    // 270 becomes 0, which is index 0.
                    float angle = -PlayerInput.MenuActions.Move.Angle + 270f;
                    int angleIndex = GetIndexForAngle(angle);

                    // The index can reach the slots kept for the gap; for example, with 7 items
                    // and a gap of 1, an angle of 315° gives index 7, which wraps to 0.
                    _menu.SetHighlightedItem(angleIndex % _menu.Items.Count);

                    return true;
                }
            }
            else
            {
                if (CheckMoveToPrevious(inputEvent))
                {
                    _menu.HighlightPrevious();
                    _lastOffsetAttemptTime = Time.realtimeSinceStartup;

                    processed = true;

                    // A repeat count of 0 marks a fresh press rather than an auto-repeat, so the
                    // acceleration timer restarts here.
                    if (UIInput.CurrentKeyRepeatCount == 0)
                        _movementStartTime = _lastOffsetAttemptTime;

                    // In this method the lock is lifted only in the idle branch below, and only
                    // when _overrideRepeatRate is set.
                    _menu.LockWrapAround(true);
                }
                else if (CheckMoveToNext(inputEvent))
                {
                    _menu.HighlightNext();
                    _lastOffsetAttemptTime = Time.realtimeSinceStartup;

                    processed = true;

                    if (UIInput.CurrentKeyRepeatCount == 0)
                        _movementStartTime = _lastOffsetAttemptTime;

                    _menu.LockWrapAround(true);
                }
                else
                {
                    if ((Time.realtimeSinceStartup - _lastOffsetAttemptTime) > 1f
                        && _menu.LastAttemptedOffset != 0
                       )
                    {
                        _menu.ClearLastOffset();
                    }

                    if (_overrideRepeatRate
                        && UIInput.CurrentKeyRepeatCount == 0
                       )
                    {
                        UIInput.ResetKeyRepeatRate();
                        _menu.LockWrapAround(false);
                    }
                }

                if (_overrideRepeatRate)
                {
                    // This runs every frame, even when idle, so the elapsed time keeps growing
                    // until the next fresh press. Example: _timeToReachMaxRotation 2, held 1s,
                    // curve value 0.5, _keyRepeatRate 0.05 gives Lerp(0.1, 0.05, 0.5) = 0.075.
                    float stepSize = Time.realtimeSinceStartup - _movementStartTime;

                    float deltaNormalized = stepSize / _timeToReachMaxRotation;

                    float curveAccelerationValue = _keyRepeatGrowth.Evaluate(deltaNormalized);

                    UIInput.OverrideKeyRepeatRate(Mathf.Lerp(0.1f, _keyRepeatRate, curveAccelerationValue), -1f);
                }
            }

            return processed;
        }

        /// <summary>
        /// Each frame covers a fixed fraction of the remaining distance; for example, speed 10 at
        /// 60 fps gives about 17% per frame. Unscaled time keeps this moving while the time scale
        /// is 0.
        /// </summary>
        private void Update()
        {
            _rotationRoot.transform.rotation = Quaternion.Lerp(_rotationRoot.transform.rotation, _targetRotation,
                                                               _rotationSpeed * Time.unscaledDeltaTime);
            _cursorRoot.sizeDelta = Vector2.Lerp(_cursorRoot.sizeDelta, _defaultCursorSize,
                                                 _rotationSpeed * Time.unscaledDeltaTime);
        }

        /// <summary>
        /// Instantly move the visuals to the target rotation. Only used for menu setup to avoid the player navigating the menu
        /// in the wrong direction from where the lerp is starting from because the camera isn't looking forward (and thus the menu isn't rotated the same as what the player thinks it is).
        /// </summary>
        private void ForceSetRotation()
        {
            _rotationRoot.transform.rotation = _targetRotation;
            _cursorRoot.sizeDelta = _defaultCursorSize;
        }

        public void SetHighlightedItem(int index)
        {
            _menu.SetHighlightedItem(index);
        }

        /// <summary>
        /// Behaves the same whether changed is true or false, so an attempt that did not change the
        /// highlight still re-targets the rotation and pulses the cursor.
        /// </summary>
        private void HandleTryChangingHighlightedItem(bool changed)
        {
            var item = _options[_menu.HighlightedItemIndex];

            if (item.HighlightTransition == UIMenuItemControl.TransitionType.ColorGradient)
            {
                for (int i = 0; i < _options.Count; i++)
                {
                    // Distance is measured by index, not around the ring: with item 0 highlighted,
                    // item 6 gets distance 6.
                    _options[i].DistanceToHighlight = Mathf.Abs(i - _menu.HighlightedItemIndex);
                    _options[i].RefreshGradient();
                }
            }

            // Rotates the root by the negative of the item's own angle, so the item lands at the
            // root's zero. An item at -45° reads as 315°, and -315° is the same as 45°.
            _targetRotation = Quaternion.Euler(0, 0, -item.transform.localEulerAngles.z);

            _cursorRoot.sizeDelta = _cursorSizeBump;
        }

        /// <summary>
        /// Wraps the angle by at most one turn, then rounds to the nearest slot using the step's
        /// magnitude; for example, 100° with a 45° step gives 2.22, which rounds to 2.
        /// </summary>
        private int GetIndexForAngle(float angle)
        {
            if (angle < 0)
                angle += 360;
            else if (angle > 360)
                angle -= 360;

            return Mathf.RoundToInt(angle / Mathf.Abs(GetAngleStep()));
        }

        public float GetAngleForIndex(int index)
        {
            return index * GetAngleStep();
        }

        private float GetAngleStep()
        {
            // The gap adds empty slots to the circle: 7 items with a gap of 1 give 8 slots of 45°,
            // and the last slot stays empty. The result is negated for counterclockwise mode.
            float angleStep = 360f / (_itemCount + _gapSize);

            if (_mode == Mode.CounterClockwise)
                angleStep *= -1;

            return angleStep;
        }

        /// <summary>
        /// The signed arc from the last item round to the first across the gap; for example, 45° ×
        /// 2 = 90°.
        /// </summary>
        public float GetGapArcSize() => GetAngleStep() * (_gapSize + 1);

        private bool CheckMoveToPrevious(UIInput.InputEvent evt)
        {
            return (_mode == Mode.CounterClockwise && evt == UIInput.InputEvent.Down) ||
                   (_mode == Mode.Clockwise && evt == UIInput.InputEvent.Up);
        }

        private bool CheckMoveToNext(UIInput.InputEvent evt)
        {
            return (_mode == Mode.CounterClockwise && evt == UIInput.InputEvent.Up) ||
                   (_mode == Mode.Clockwise && evt == UIInput.InputEvent.Down);
        }

        private enum Mode
        {
            Clockwise,
            CounterClockwise
        }
    }
}
