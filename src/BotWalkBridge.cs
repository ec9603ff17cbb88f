/*
 * Opens and closes bridge segments by how many of two pressure plates are held down, animating
 * each segment between a collapsed and a full shape. Start subscribes to both plates' down and up
 * events and collapses every segment, and Update advances each segment's animation every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class BotWalkBridge : MonoBehaviour
{
    public PressurePlate pressurePlate1;
    public PressurePlate pressurePlate2;

    /// <summary>
    /// Plates currently down; the count picks the segment index.
    /// </summary>
    private List<PressurePlate>                       _activePressurePlates;
    public  BridgeSegment[]                     bridgeSegments2;
    private int                                 _currentBridgeIndex;

    private void Start()
    {
        _activePressurePlates = new List<PressurePlate>();
        pressurePlate1.plateDown += () => PlateDown(pressurePlate1);
        pressurePlate2.plateDown += () => PlateDown(pressurePlate2);
        pressurePlate1.plateUp += () => PlateUp(pressurePlate1);
        pressurePlate2.plateUp += () => PlateUp(pressurePlate2);

        foreach (BridgeSegment bridgeSegment in bridgeSegments2)
        {
            bridgeSegment.Init();
        }
    }

    private void PlateDown(PressurePlate plate)
    {
        if (!_activePressurePlates.Contains(plate))
        {
            _activePressurePlates.Add(plate);
        }

        // The segment index is the plate count minus one and is not tied to a particular plate:
        // one plate opens segment 0 and two plates open segment 1. A repeated down event targets
        // the same segment, which ignores an unchanged state.
        bridgeSegments2[_activePressurePlates.Count - 1].SetIsOpen(true);
    }

    private void PlateUp(PressurePlate plate)
    {
        if (_activePressurePlates.Contains(plate))
        {
            // Closes the highest open segment before the count drops. For example, with both
            // plates down, lifting plate 1 closes segment 1 and leaves segment 0 open.
            bridgeSegments2[_activePressurePlates.Count - 1].SetIsOpen(false);
            _activePressurePlates.Remove(plate);
        }
    }

    private void Update()
    {
        for (int i = 0; i < bridgeSegments2.Length; i++)
        {
            bridgeSegments2[i].Evaluate();
        }
    }

    [System.Serializable]
    public class BridgeSegment
    {
        public GameObject gameObject;
        [AnimationCurveClamped.ClampedCurve]
        public AnimationCurve openCurve;
        public float openDuration;

        private bool    _currentState;
        /// <summary>
        /// -1 means no change has been requested yet, so Evaluate does nothing.
        /// </summary>
        private float   _timer = -1;
        private Vector3 _targetScale;
        private Vector3 _startScale;
        private Vector3 _openScale;
        private Vector3 _closedScale;
        private Vector3 _targetPosition;
        private Vector3 _startPosition;
        private Vector3 _openPosition;
        private Vector3 _closedPosition;

        public void Init()
        {
            // The placed scene shape is the open shape. The closed shape has zero z scale and is
            // moved along forward by half the z scale: z scale 10 at the origin facing +Z closes
            // to (0,0,5).
            _openScale    = gameObject.transform.localScale;
            _openPosition = gameObject.transform.position;
            _closedPosition = _openPosition + gameObject.transform.forward * _openScale.z * 0.5f;
            _closedScale = new Vector3(_openScale.x, _openScale.y, 0);
            gameObject.transform.localScale = _closedScale;
            gameObject.transform.position   = _closedPosition;
        }

        public void Evaluate()
        {
            if (_timer <= -1)
                return;
            // The timer keeps running after the duration ends, so from then on the curve is
            // sampled at values above 1.
            _timer += Time.deltaTime;
            gameObject.transform.localScale = Vector3.Lerp(_startScale, _targetScale, openCurve.Evaluate(_timer / openDuration));
            gameObject.transform.position   = Vector3.Lerp(_startPosition, _targetPosition, openCurve.Evaluate(_timer / openDuration));
        }

        public void SetIsOpen(bool state)
        {
            if (_currentState == state)
            {
                return;
            }

            _currentState                   =  state;
            // Starting from the current transform lets a reversal in mid-animation continue from
            // where the segment is.
            _startScale = gameObject.transform.localScale;
            _targetScale                    =  _currentState ? _openScale : _closedScale;
            _startPosition = gameObject.transform.position;
            _targetPosition                 =  _currentState ? _openPosition : _closedPosition;
            _timer                          =  0;
        }
    }
}
