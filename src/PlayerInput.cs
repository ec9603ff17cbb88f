using Welbelor;
using InControl;
using UnityEngine;

public static class PlayerInput
{
    private static bool _inputFrozenByGameplay = false;

    /// <summary>
    /// Reads true when gameplay or menu froze input; the setter touches only the gameplay flag so
    /// the menu freeze survives it.
    /// </summary>
    public static bool inputFrozen
    {
        get => _inputFrozenByGameplay || _inputFrozenByMenu;
        set => _inputFrozenByGameplay = value;
    }

    private static bool _inputFrozenByMenu = false;

    public static bool inputFrozenByMenu
    {
        get => _inputFrozenByMenu;
        set => _inputFrozenByMenu = value;
    }

    public static bool isGamePadInput = false;

    // Control stick stuff.

    static float inControlDeadzone = 0.2f;
    static float inControlOuterZone = 0.9f;
    static float deadzone = 0.35f;
    static float outerzone = 0.85f;
    static float curveAmount = 1.5f;

    /// <summary>
    /// Direction-snap suppression only checks frames where this frame's remapped magnitude is below
    /// 0.6.
    /// </summary>
    static float recoilThreshold = 0.6f;
    static float recoilLaunchThreshold = 0.8f;
    static float recoilAngleThreshold = 120; // Degrees

    static int lastFrame = -1;

    static int historyIndex = -1;
    static int moveInputHistoryLength = 3;
    /// <summary>
    /// Ring buffer of the last three remapped stick vectors, written once per frame.
    /// </summary>
    static Vector3[] stickInputHistory = new Vector3[moveInputHistoryLength];

    static Vector3 moveInputCached = Vector3.zero;

    static bool _useInControl = true;

    public static PlayerInputActions Actions;
    public static MenuInputActions MenuActions;

    public static void Initialize()
    {
        Actions = PlayerInputActions.CreateWithDefaultBindings();
        MenuActions = MenuInputActions.CreateWithDefaultBindings();

        if (Globals.instance != null)
        {
            Globals.instance.settingsManager.LoadKeyBindings(Actions);
        }

        Actions.Initialize();
        MenuActions.Initialize(Actions);
        isGamePadInput = false;
    }

    internal static void SetInputConfig(GameConfig.InputType inputType)
    {
    }

    /// <summary>
    /// Warp button reads are false during an active warp or while input is frozen.
    /// </summary>
    public static bool GetWarpButtonPressed()
    {
        if (Globals.warpManager.IsWarpActive())
            return false;

        if (inputFrozen)
            return false;

        bool pressed = WasActionPressed();
        if (pressed)
            isGamePadInput = WasActionGamepadInput();

        return pressed;
    }

    public static bool GetWarpButtonReleased()
    {
        if (Globals.warpManager.IsWarpActive())
            return false;

        if (inputFrozen)
            return false;

        return WasActionReleased();
    }

    public static bool GetWarpButton()
    {
        if (Globals.warpManager.IsWarpActive())
            return false;

        if (inputFrozen)
            return false;

        return IsActionPressed();
    }

    public static float GetMoveInputX()
    {
        if (inputFrozen)
        {
            return 0;
        }

        // The flag is set true only while moving on a device binding, so keyboard or idle input
        // clears it.
        isGamePadInput = IsMovePressed() && WasMoveGamepadInput();

        return GetMoveX();
    }

    public static float GetMoveInputY()
    {
        if (inputFrozen)
        {
            return 0;
        }

        isGamePadInput = IsMovePressed() && WasMoveGamepadInput();

        return GetMoveY();
    }

    /// <summary>
    /// Returns the curved, deadzoned move vector in the XZ plane; repeated calls in a frame return
    /// the cached result so history advances once per frame.
    /// </summary>
    public static Vector3 GetMoveInput()
    {
        if (inputFrozen)
        {
            return Vector3.zero;
        }

        // Ensure we're only recording stick input once per frame.

        int frame = Time.frameCount;

        if (frame == lastFrame)
        {
            return moveInputCached;
        }

        lastFrame = frame;


        isGamePadInput = IsMovePressed() && WasMoveGamepadInput();

        historyIndex++;

        if (historyIndex >= moveInputHistoryLength)
        {
            historyIndex = 0;
        }

        Vector3 stick = new Vector3(GetMoveX(), 0, GetMoveY());

        // Deadzone and scaling.
        // To ensure we get the same inputs between controllers, InControl's zones are used to crop and
        // adjust the clipped inputs so we get a consistent working input distance.
        // The magnitude of the stick vector is used rather than the clipped x and z axes.

        float inControlMagnitude = Mathf.Lerp(inControlDeadzone, inControlOuterZone, stick.magnitude);

        // Example: stick length 0.5 maps to 0.55, which is 0.4 of the way from 0.35 to 0.85; 0.4
        // to the power 1.5 gives about 0.25.
        float magnitude = Mathf.Pow(Mathf.InverseLerp(deadzone, outerzone, inControlMagnitude), curveAmount);
        Vector3 direction = stick.normalized * magnitude;

        // Snap angle.
        // If we're transitioning between large angles - e.g. 120+ degrees - then move that input
        // to zero. This can help prevent the jump around from axis to axis and hopefully make things
        // more controllable by the player.

        // Adding a condition for an `additive factor` of 0 so we don't get jiggling while deadzoned

        if (magnitude > 0 && inControlMagnitude < recoilThreshold)
        {
            // If a recorded input in the history has a big enough input dir we're either launching or changing direction fast.

            for (int i = 0; i < moveInputHistoryLength; i++)
            {
                // Skip the slot that is about to be overwritten with this frame's input.
                if (i != historyIndex)
                {
                    // If the previous input is big enough we're either launching or changing direction:

                    Vector3 prev = stickInputHistory[i];

                    if (prev.sqrMagnitude >= recoilLaunchThreshold * recoilLaunchThreshold)
                    {
                        // If the prev direction isn't close to the currently reported dir we must be changing
                        // direction so just stop inputting on both axes.

                        if (Vector3.Angle(prev, direction) > recoilAngleThreshold)
                        {
                            // A recent strong input pointing over 120 degrees away means a fast
                            // reversal, so input is dropped for this frame.
                            direction = Vector3.zero;
                            break;
                        }
                    }
                }
            }
        }

        // History stores the remapped vector before deadzone and zeroing, so later frames compare
        // against what the stick really did.
        stickInputHistory[historyIndex] = stick.normalized * inControlMagnitude;

        moveInputCached = direction;

        return direction;
    }

    public static bool GetAccessibility()
    {
        // Accessibility is on when movement also binds the right stick.
        return PlayerInputActions.ModeSupports(Actions.JoystickMoveBindingMode, PlayerInputActions.MoveStickFlags.RightStick);
    }

    public static void SetAccessibilityBindings(bool value)
    {
        if (!value)
        {
            Actions.SetJoystickMoveBinding(PlayerInputActions.MoveStickFlags.LeftStick);
            Actions.SetJoystickActionBinding(PlayerInputActions.JoystickActionMode.SingleButton);
            MenuActions.SetJoystickMoveBinding(PlayerInputActions.MoveStickFlags.LeftStick | PlayerInputActions.MoveStickFlags.DPad);
        }
        else
        {
            // Accessibility binds movement to both sticks and the D-pad and makes every button
            // act.
            Actions.SetJoystickMoveBinding(PlayerInputActions.MoveStickFlags.LeftStick | PlayerInputActions.MoveStickFlags.RightStick | PlayerInputActions.MoveStickFlags.DPad);
            Actions.SetJoystickActionBinding(PlayerInputActions.JoystickActionMode.AllButtons);
            MenuActions.SetJoystickMoveBinding(PlayerInputActions.MoveStickFlags.LeftStick | PlayerInputActions.MoveStickFlags.RightStick | PlayerInputActions.MoveStickFlags.DPad);
        }
    }


    /// <summary>
    /// The Unity Input fallbacks use the Fire1, Horizontal and Vertical axes; _useInControl is true
    /// unless changed.
    /// </summary>
    static bool IsActionPressed()
    {
        if (!_useInControl)
        {
            return Input.GetButton("Fire1");
        }

        return Actions.Action.IsPressed;
    }

    static bool WasActionPressed()
    {
        if (!_useInControl)
        {
            return Input.GetButtonDown("Fire1");
        }

        return Actions.Action.WasPressed;
    }

    static bool WasActionReleased()
    {
        if (!_useInControl)
        {
            return Input.GetButtonUp("Fire1");
        }

        return Actions.Action.WasReleased;
    }

    static bool WasActionGamepadInput()
    {
        return Actions.Action.LastInputType == BindingSourceType.DeviceBindingSource;
    }

    static float GetMoveX()
    {
        if (!_useInControl)
        {
            return Input.GetAxis("Horizontal");
        }

        return Actions.Move.X;
    }

    static float GetMoveY()
    {
        if (!_useInControl)
        {
            return Input.GetAxis("Vertical");
        }

        return Actions.Move.Y;
    }

    static bool IsMovePressed()
    {
        if (!_useInControl)
        {
            float hor = Input.GetAxisRaw("Horizontal");
            float ver = Input.GetAxisRaw("Vertical");

            // Any nonzero raw axis counts as pressed; no deadzone is applied here.
            return hor > 0.0f || hor < 0.0f || ver > 0.0f || ver < 0.0f;
        }

        return Actions.Move.IsPressed;
    }

    static bool WasMoveGamepadInput()
    {
        return Actions.Move.LastInputType == BindingSourceType.DeviceBindingSource;
    }
}
