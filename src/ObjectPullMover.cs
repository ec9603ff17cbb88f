/*
 * Moves, and optionally rotates, this object in local space according to the pull fraction from
 * the PullRotater, shaped by moveCurve. Start fixes the rest position and a target along
 * moveDirection, and each physics tick places the object between them. When an orb container is
 * given and movePlayerWithTransform is set, that container's pick-up and put-down events decide
 * whether the player's height is dragged along.
 */
using UnityEngine;

//Needs to be attached to an object with a PullRotator component
public class ObjectPullMover : MonoBehaviour {
    public PullRotater      pullRotator;

    //Translation
    Vector3                _startPosition;
    public float            moveDistance;
    public Vector3          moveDirection;
    Vector3                _moveTarget;
    public bool             reversed;
    [AnimationCurveClamped.ClampedCurve]
    public AnimationCurve   moveCurve;
    public bool             movePlayerWithTransform;
    public OrbContainer     orbContainer;
    bool                    _playerDraggingOrb;


    [Header("Free Rotate")]
    public bool             freeRotate;
    public Vector3          freeRotateAxis;
    public float            rotateAmount;
    Quaternion             _startRotation;
    Quaternion             _targetRotation;

    void Start() {
        _startPosition = transform.localPosition;
        // moveDirection is not normalized, so the distance travelled is moveDistance times its
        // length.
        _moveTarget = _startPosition + moveDirection * moveDistance;
        if(orbContainer != null && movePlayerWithTransform) {
            orbContainer.orbPickUpEvent += OrbPickUpEvent;
            orbContainer.orbPutDownEvent += OrbPutDownEvent;
        }

        _startRotation = transform.localRotation;
        _targetRotation = Quaternion.LookRotation(freeRotateAxis);
    }

    void OrbPutDownEvent() {
        _playerDraggingOrb = false;
    }

    void OrbPickUpEvent() {
        _playerDraggingOrb = true;
    }

    public void FixedUpdate() {
        if(freeRotate) {
            // The rotation target is rebuilt every tick as rotateAmount degrees about the
            // normalized axis. reversed swaps the two ends of the Slerp.
            _targetRotation = Quaternion.AngleAxis(rotateAmount, freeRotateAxis.normalized);
            if(reversed) {
                transform.localRotation = Quaternion.Slerp(_targetRotation, _startRotation, moveCurve.Evaluate(pullRotator.GetPullFracValue()));
            } else {
                transform.localRotation = Quaternion.Slerp(_startRotation, _targetRotation, moveCurve.Evaluate(pullRotator.GetPullFracValue()));
            }
            
        }

        // When not reversed, curve output 0 gives a factor of 1, which is the start position, and
        // output 1 gives the target. reversed inverts this.
        transform.localPosition = Vector3.Lerp(
            _moveTarget, _startPosition, Mathf.Lerp(reversed ? 0 : 1, reversed ? 1 : 0, moveCurve.Evaluate(pullRotator.GetPullFracValue()))
        );

        if(_playerDraggingOrb && movePlayerWithTransform) {
            var p = Globals.player.transform.position;
            // Only the player's Y changes, set to this object's world Y.
            p.y = transform.position.y;
            Globals.player.transform.position = p;

            
        }
    }
}
