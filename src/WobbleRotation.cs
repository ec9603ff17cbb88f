/*
 * Wobbles the object around its starting local rotation with a separate sine wave on each Euler
 * axis.
 */
using UnityEngine;

public class WobbleRotation : MonoBehaviour
{
    [SerializeField]
    private Vector3 rotationAmount = new Vector3(10f, 0f, 10f);

    [SerializeField]
    private Vector3 rotationSpeed = new Vector3(1f, 0f, 1f);

    [SerializeField]
    private Vector3 timeOffset;

    private Transform _transform;
    private Quaternion _startRotation;

    // Start is called before the first frame update
    private void Start()
    {
        _transform = transform;
        _startRotation = _transform.localRotation;
    }

    // Update is called once per frame
    private void Update()
    {
        // Example: amount 10 and speed 1 swing an axis between −10 and 10 degrees every 2π ≈ 6.28
        // seconds; timeOffset is added before scaling by speed, so it shifts that axis's phase.
        var rotation = Quaternion.Euler(
            Mathf.Sin((Time.time + timeOffset.x) * rotationSpeed.x) * rotationAmount.x,
            Mathf.Sin((Time.time + timeOffset.y) * rotationSpeed.y) * rotationAmount.y,
            Mathf.Sin((Time.time + timeOffset.z) * rotationSpeed.z) * rotationAmount.z
        );

        // Multiplying onto the rotation captured in Start keeps the wobble relative to it instead
        // of accumulating.
        _transform.localRotation = _startRotation * rotation;
    }
}
