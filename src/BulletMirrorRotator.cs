/*
 * Turns this object about Y by rotateAngles on each trigger: a bullet hitting a child mirror, a
 * pressure plate going down or up, or an interactive plate going down. Each turn waits
 * rotateDelay, follows rotateCurve over rotateDuration, and then unlocks the interactive plate.
 */
using UnityEngine;

public class BulletMirrorRotator : MonoBehaviour {
    private BulletMirror[] _mirrors;
    public float rotateAngles;
    private bool _doRotate = false;
    public float rotateDuration;
    [AnimationCurveClamped.ClampedCurve] public AnimationCurve rotateCurve;
    private float _timer = 0;
    private Quaternion _startRotation;
    private Quaternion _targetRotation;
    private float _currentYRotation;

    public PressurePlate pressurePlate;

    public PressurePlateInteractive pressurePlateInteractive;

    public bool rotateOnHit = true;
    public float rotateDelay = 0.5f;

    void Start() {
        if (rotateOnHit) {
            _mirrors = GetComponentsInChildren<BulletMirror>();

            foreach (BulletMirror mirror in _mirrors) {
                mirror.OnHit += OnHit;
            }
        }

        _currentYRotation = transform.eulerAngles.y;

        if (pressurePlate != null) {
            pressurePlate.plateDown += PressurePlateOnPlateDown;
            pressurePlate.plateUp += PressurePlateOnPlateUp;
        }

        if (pressurePlateInteractive) {
            pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
        }
    }

    private void PressurePlateInteractive_plateDown() {
        DoRotate();
    }

    private void PressurePlateOnPlateUp() {
        DoRotate();
    }

    private void PressurePlateOnPlateDown() {
        DoRotate();
    }

    private void OnHit(Gameplay.Bullet obj) {
        DoRotate();
    }

    private void DoRotate() {
        // The target angle accumulates, so repeated triggers keep stepping by rotateAngles even
        // while a previous turn is running; the new turn starts from the current rotation.
        _currentYRotation += rotateAngles;
        _startRotation = transform.rotation;
        _targetRotation = Quaternion.Euler(_startRotation.eulerAngles.x, _currentYRotation, _startRotation.eulerAngles.z);
        _doRotate = true;
        // A negative start time gives the delay: with a delay of 0.5 and a duration of 1, the turn
        // ends 1.5 s after the trigger.
        _timer = rotateDelay * -1;
    }

    void Update() {
        if (_doRotate) {
            _timer += Time.deltaTime;
            transform.localRotation = Quaternion.Lerp(_startRotation, _targetRotation, rotateCurve.Evaluate(_timer / rotateDuration));

            if (_timer >= rotateDuration) {
                _doRotate = false;

                if (pressurePlateInteractive) {
                    pressurePlateInteractive.Unlock(true);
                }
            }
        }
    }
}
