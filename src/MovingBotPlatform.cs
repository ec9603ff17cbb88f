/*
 * Shuttles a platform back and forth between two targets along a curve, pausing at each end. The
 * RobotToilet is active only while the platform is within 2 units of it.
 */
using AnimationCurveClamped;

using UnityEngine;

public class MovingBotPlatform : MonoBehaviour
{
    public Transform target1;

    public Transform target2;

    public GameObject movePlatform;

    private Vector3 _currentStart;

    private Vector3 _currentTarget;

    private float _timer;

    [ClampedCurve]
    public AnimationCurve moveCurve;

    public float moveDuration;

    public float moveWait;

    public RobotToilet robotToilet;

    private void Start()
    {
        this._currentStart = movePlatform.transform.position;
        this._currentTarget = target2.position;
    }

    private void Update()
    {
        this._timer += Time.deltaTime;
        movePlatform.transform.position = Vector3.Lerp(_currentStart, _currentTarget, moveCurve.Evaluate(_timer / moveDuration));
        // After moveDuration plus moveWait, the next leg starts from the current position toward
        // the other target; the first leg heads for target2.
        if (this._timer > moveDuration + moveWait)
        {
            this._currentStart = movePlatform.transform.position;
            this._currentTarget = ((this._currentTarget == target1.position) ? target2.position : target1.position);
            this._timer = 0f;
        }
        this.robotToilet.SetActive(Vector3.Distance(this.movePlatform.transform.position, this.robotToilet.transform.position) < 2f);
    }
}
