/*
 * Moves this object between its scene position and a point 20 units below it, following a pressure
 * plate: pressing raises it and releasing lowers it. Each plate event restarts a timed,
 * curve-shaped move from the current position, so a reversal mid-move stays smooth.
 */
using UnityEngine;

public class HoverBlockTest : MonoBehaviour
{
    public PressurePlate pressurePlate;

    public float moveDuration;

    public AnimationCurve moveCurve;

    private Vector3 _upPosition;

    private Vector3 _downPosition;

    private Vector3 _targetPosition;

    private Vector3 _startPosition;

    /// <summary>
    /// A value of -1 or less means no move is running, and Update does nothing.
    /// </summary>
    private float _timer = -1f;

    private void Start()
    {
        this.pressurePlate.plateDown += this.PressurePlateOnPlateDown;
        this.pressurePlate.plateUp += this.PressurePlateOnPlateUp;
        this._upPosition = base.transform.position;
        this._downPosition = this._upPosition + Vector3.down * 20f;
        base.transform.position = this._downPosition;
    }

    private void PressurePlateOnPlateUp()
    {
        this._targetPosition = this._downPosition;
        this._startPosition = base.transform.position;
        this._timer = 0f;
    }

    private void PressurePlateOnPlateDown()
    {
        this._targetPosition = this._upPosition;
        this._startPosition = base.transform.position;
        this._timer = 0f;
    }

    private void Update()
    {
        if (_timer <= -1f)
        {
            return;
        }
        this._timer += Time.deltaTime;
        base.transform.position = Vector3.Lerp(_startPosition, _targetPosition, moveCurve.Evaluate(_timer / moveDuration));
        // The move ends once the timer passes moveDuration, so the final frame samples the curve
        // just past 1.
        if (_timer > moveDuration)
        {
            this._timer = -1f;
        }
    }
}
