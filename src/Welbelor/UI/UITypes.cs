/*
 * Turns the menu actions of PlayerInput into one InputEvent per frame, held in the static
 * CurrentEvent until the next UpdateInputState or a Consume. Cancel, Menu and Submit are checked
 * first, then Down, Up, Left and Right, and the first hit wins. Directions fire on press and again
 * while held, first after a delay and then at a repeat rate, both measured in real time.
 */
using InControl;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIInput
    {
        public enum InputEvent
        {
            None = 0,
            Down,
            Up,
            Left,
            Right,
            Cancel,
            Select,
            Menu
        }

        // used to prevent repeated triggers for key-held down
        private static float nextRepeatDown = -1;
        private static float nextRepeatUp = -1;
        private static float nextRepeatLeft = -1;
        private static float nextRepeatRight = -1;

        // key held down is constantly changing depending on how long it's been pressed
        private static float currentKeyRepeatRate = DefaultKeyRepeatRate;
        private static float currentKeyRepeatDelay = keyRepeatDelay;
        private const float keyRepeatDelay = 0.2f;
        public const float DefaultKeyRepeatRate = 0.1f;

        public static InputEvent CurrentEvent = InputEvent.None;
        /// <summary>
        /// Counts repeats of held directions, not first presses; it is shared by all four
        /// directions and reset when the direction being checked is released.
        /// </summary>
        public static int CurrentKeyRepeatCount = 0;
        public static bool DoInputRefinement = false;
        
        /// <summary>
        /// When DoInputRefinement is on, a move that turns by more than 150 degrees within 3 frames
        /// of the last recorded one skips the whole update. From (0, 1) on frame 100 to (0, -1) on
        /// frame 101 the angle is 180 and the gap is 1, so that frame is skipped; a zero last move
        /// gives an angle of 0 and never skips.
        /// </summary>
        private const float RecoilAngleCutoff = 150f;
        private const int RecoilAvoidWindow = 3;
        
        private static Vector2 _lastMoveInput;
        private static int _lastMoveInputFrame;
        
        public static void Consume()
        {
            CurrentEvent = InputEvent.None;
        }

        public static InputEvent GetInputEvent()
        {
            return CurrentEvent;
        }

        public static void ResetPressedInput()
        {
            nextRepeatDown = -1;
            nextRepeatUp = -1;
            nextRepeatLeft = -1;
            nextRepeatRight = -1;
            UIInput.ResetKeyRepeatRate();
        }

        public static void ResetKeyRepeatRate()
        {
            currentKeyRepeatRate = DefaultKeyRepeatRate;
            currentKeyRepeatDelay = keyRepeatDelay;
        }

        /// <summary>
        /// A negative delay keeps the current delay; both values stay overridden until
        /// ResetKeyRepeatRate.
        /// </summary>
        public static void OverrideKeyRepeatRate(float rate, float delay = -1f)
        {
            currentKeyRepeatRate = rate;
            if (delay >= 0f)
            {
                currentKeyRepeatDelay = delay;
            }
        }

        public static void UpdateInputState()
        {
            if (DoInputRefinement)
            {
                float angle = Vector2.Angle(_lastMoveInput, PlayerInput.MenuActions.Move.Value);
                int frameDelta = Time.frameCount - _lastMoveInputFrame;
                if (angle > RecoilAngleCutoff && frameDelta < RecoilAvoidWindow)
                {
                    // we want to avoid canceling first, so just bail
                    return;
                }
                _lastMoveInput = PlayerInput.MenuActions.Move.Value;
                _lastMoveInputFrame = Time.frameCount;
            }
            if (PlayerInput.MenuActions.Cancel.WasPressed)
            {
                CurrentEvent = InputEvent.Cancel;
                return;
            }
            
            if (PlayerInput.MenuActions.OpenMenu.WasPressed)
            {
                CurrentEvent = InputEvent.Menu;
                return;
            }

            if (PlayerInput.MenuActions.Submit.WasPressed)
            {
                CurrentEvent = InputEvent.Select;
                return;
            }
            
            if (CheckAction(PlayerInput.MenuActions.Down, ref nextRepeatDown))
            {
                CurrentEvent = InputEvent.Down;
                return;
            }

            if (CheckAction(PlayerInput.MenuActions.Up, ref nextRepeatUp))
            {
                CurrentEvent = InputEvent.Up;
                return;
            }

            if (CheckAction(PlayerInput.MenuActions.Left, ref nextRepeatLeft))
            {
                CurrentEvent = InputEvent.Left;
                return;
            }

            if (CheckAction(PlayerInput.MenuActions.Right, ref nextRepeatRight))
            {
                CurrentEvent = InputEvent.Right;
                return;
            }

            CurrentEvent = InputEvent.None;
        }

        /// <summary>
        /// Uses real time, so repeats ignore the time scale. With the defaults, a press at 10.00
        /// fires and sets the next time to 10.20; while held, a check at 10.25 fires and sets
        /// 10.35, then repeats roughly every 0.1 seconds. Release sets the next time to 0 and
        /// clears the repeat count.
        /// </summary>
        private static bool CheckAction(PlayerAction action, ref float nextActivationTime)
        {
            float currentTime = Time.realtimeSinceStartup;
            
            if (action.WasPressed)
            {
                nextActivationTime = currentTime + currentKeyRepeatDelay;
                return true;
            }

            if (action.IsPressed)
            {
                if (currentTime > nextActivationTime)
                {
                    nextActivationTime = currentTime + currentKeyRepeatRate;
                    CurrentKeyRepeatCount++;
                    return true;
                }
            }
            else if (action.WasReleased)
            {
                nextActivationTime = 0;
                CurrentKeyRepeatCount = 0;
            }
            
            return false;
        }
    }

    // utility class to allow context-specific menu screen state
    public abstract class UIData
    {
        protected UIData()
        {
        }
    }
}
