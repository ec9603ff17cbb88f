/*
 * Moves a bot around a corner by slerping between the rotations of two pivot transforms. It places
 * the bot on a circle of cornerRadius around this object's position, with the bot's up along the
 * blended rotation's up. Update drives the blend with a sine wave and spins the visuals.
 * OnDrawGizmos runs the same placement, so the result is visible in the editor.
 */
using UnityEngine;

public class CornerTest : MonoBehaviour
{
    public float cornerRadius = 0.7f;

    public float rotateSpeed = -150f;

    public float cornerSpeed = 3f;

    public Transform pivotA;

    public Transform pivotB;

    public Transform bot;

    public Transform botVisuals;

    [Range(0f, 1f)]
    public float fraction;

    public bool showLines;

    private void Update()
    {
        // Maps sin into 0..1 and overwrites the inspector value every frame. For example, sin = 0
        // gives fraction 0.5, halfway between the pivots.
        fraction = (Mathf.Sin(Time.time * cornerSpeed) + 1f) * 0.5f;
        UpdateMovement();
        botVisuals.Rotate(0f, rotateSpeed * Time.deltaTime, 0f);
    }

    private void UpdateMovement()
    {
        Vector3 cornerCenter = base.transform.position;
        Vector3 pivotAPosition = pivotA.position;
        Vector3 pivotAUp = pivotA.up;
        Vector3 pivotBPosition = pivotB.position;
        Vector3 pivotBUp = pivotB.up;
        if (showLines)
        {
            Debug.DrawLine(pivotAPosition, pivotAPosition + pivotAUp, Color.green);
            Debug.DrawLine(pivotBPosition, pivotBPosition + pivotBUp, Color.red);
        }
        Quaternion pivotARotation = pivotA.rotation;
        Quaternion pivotBRotation = pivotB.rotation;
        Quaternion blendedRotation = Quaternion.Slerp(pivotARotation, pivotBRotation, fraction);
        if (showLines)
        {
            Debug.DrawLine(cornerCenter, cornerCenter + blendedRotation * Vector3.up * cornerRadius, Color.yellow);
            Debug.DrawLine(cornerCenter, cornerCenter + pivotARotation * Vector3.up * cornerRadius, Color.red);
            Debug.DrawLine(cornerCenter, cornerCenter + pivotBRotation * Vector3.up * cornerRadius, Color.green);
        }
        Vector3 blendedUp = blendedRotation * Vector3.up;
        bot.up = blendedUp;
        // Position and up share blendedRotation, so the bot stays normal to the circle; at
        // fraction 0 it sits cornerRadius along pivotA's up.
        Vector3 botPosition = cornerCenter + blendedRotation * Vector3.up * cornerRadius;
        bot.position = botPosition;
    }

    private void OnDrawGizmos()
    {
        UpdateMovement();
    }
}
