using UnityEngine;

/// <summary>
/// Spreads expensive work over frames: each frame one operation kind may do expensive
/// (non-negligible) work, once. The first operation that asks in a frame takes the frame; other
/// kinds are refused until the next frame, unless the owner did only negligible work and released
/// the frame with SetOperationDone. Refused work is retried by its caller on a later frame.
/// </summary>
public class FrameTimeConductor : MonoBehaviour
{
    public enum Operation
    {
        Culling,
        MemoryCard,
        AssemblyCulling
    }

    public static FrameTimeConductor Instance { get; private set; }

    public static bool Initialized => Instance != null;

    private int _frame = -1;
    private bool _hasOwner;
    private Operation _owner;
    private bool _expensiveWorkDone;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Asks to run one unit of the operation in this frame; false means wait for a later frame.
    /// </summary>
    public bool TryPerformOperationInFrame(Operation operation, bool negligibleCost)
    {
        BeginFrameIfNew();
        if (_hasOwner && _owner != operation)
        {
            return false;
        }
        if (!negligibleCost)
        {
            if (_expensiveWorkDone)
            {
                return false;
            }
            _expensiveWorkDone = true;
        }
        _hasOwner = true;
        _owner = operation;
        return true;
    }

    /// <summary>
    /// The operation is finished for this frame; if it did nothing expensive, the frame is free
    /// for another operation.
    /// </summary>
    public void SetOperationDone(Operation operation)
    {
        BeginFrameIfNew();
        if (_hasOwner && _owner == operation && !_expensiveWorkDone)
        {
            _hasOwner = false;
        }
    }

    private void BeginFrameIfNew()
    {
        int frame = Time.frameCount;
        if (frame != _frame)
        {
            _frame = frame;
            _hasOwner = false;
            _expensiveWorkDone = false;
        }
    }
}
