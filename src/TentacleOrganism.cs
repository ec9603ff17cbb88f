/*
 * Animates a tentacled creature that spins at a set distance from its parent, with a swaying head
 * and four limb chains. Each LateUpdate sets the body's offset and spin, turns the head, then
 * rotates every chain segment with sine waves whose phase lags further along the chain. All of
 * these rotations are relative to the body's world rotation.
 */
using UnityEngine;

public class TentacleOrganism : MonoBehaviour
{
    [SerializeField, ReadOnly] private float distanceFromCenter;
    [SerializeField] private float speedSpin = 120f;
    [SerializeField] private RotateForever rotateForever;
    [SerializeField] private float moveAmount = 0.1f;
    [SerializeField] private float headTurnAmount = 1f;
    [SerializeField] private float turnAmount = 0f;

	[SerializeField] private float headTimeOffset = -0.2f;
    [SerializeField] private Vector3 waveFreq = Vector3.one;
	[SerializeField] private Vector3 waveAmount = new Vector3(0f, 3f, 0f);
	[SerializeField] private Vector3 waveOffset = Vector3.zero;
    [SerializeField] private float chainTimeOffset = 1f / 15f;
    [SerializeField] private AnimationCurve chainDistribution = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Space]
    [SerializeField] private Transform root;
    [SerializeField] private Transform[] front;
    [SerializeField] private Transform[] back;
    [SerializeField] private Transform[] left;
    [SerializeField] private Transform[] right;

    private void Start()
    {
        distanceFromCenter = transform.localPosition.magnitude;
    }

    private void LateUpdate()
    {
        // Bobs the body along local Z around the distance measured in Start, by up to moveAmount.
        transform.localPosition = new Vector3(0f, 0f, distanceFromCenter + Mathf.Sin(Time.time * waveFreq.y) * moveAmount);
        transform.localRotation *= Quaternion.Euler(speedSpin * Time.deltaTime, 0f, 0f);
        var rotation = transform.rotation;
        root.rotation = Quaternion.Euler(0f, Mathf.Sin((Time.time - headTimeOffset) * waveFreq.y) * headTurnAmount, 0f) * rotation;

        // Different time offsets for each chain keep the four limbs from moving in sync.
        RotateChain(rotation, front, 0.1f);
        RotateChain(rotation, back, 0.03f);
        RotateChain(rotation, left, 0.05f);
        RotateChain(rotation, right, 0.07f);
    }

    private void RotateChain(Quaternion rotation, Transform[] transforms, float timeOffset = 0f)
    {
        // start adding a bit of time after the root
        var time = Time.time + timeOffset;
        for(var i = 0; i < transforms.Length; i++)
        {
            // Each segment lags one more chainTimeOffset, so with the default 1/15 the third
            // segment lags 3/15 of a second and the wave travels down the chain.
            var timeOff = (i + 1) * chainTimeOffset;
            var angle = new Vector3(
                Mathf.Sin((time + waveOffset.x + timeOff) * waveFreq.x) * waveAmount.x,
                Mathf.Sin((time + waveOffset.y + timeOff) * waveFreq.y) * waveAmount.y,
                Mathf.Sin((time + waveOffset.z + timeOff) * waveFreq.z) * waveAmount.z
            );
            // Extra yaw grows along the chain following the curve, and the last segment samples it
            // at exactly 1 because (i+1)/Length equals 1 there.
            angle.y += turnAmount * chainDistribution.Evaluate((i + 1f) / transforms.Length);
            transforms[i].rotation = Quaternion.Euler(angle) * rotation;
        }
    }
}
