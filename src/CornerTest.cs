using UnityEngine;

/// <summary>
/// Swings the bot around this transform at cornerRadius, blending between the orientations of
/// pivotA and pivotB.
/// </summary>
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
        // The sine is mapped to 0..1, so the bot sweeps back and forth between the pivots. This
        // overwrites the inspector value every frame.
        fraction = (Mathf.Sin(Time.time * cornerSpeed) + 1f) * 0.5f;
        UpdateMovement();
        botVisuals.Rotate(0f, rotateSpeed * Time.deltaTime, 0f);
    }

    private void UpdateMovement()
    {
        Vector3 position = base.transform.position;
        Vector3 position2 = pivotA.position;
        Vector3 up = pivotA.up;
        Vector3 position3 = pivotB.position;
        Vector3 up2 = pivotB.up;
        if (showLines)
        {
            Debug.DrawLine(position2, position2 + up, Color.green);
            Debug.DrawLine(position3, position3 + up2, Color.red);
        }
        Quaternion rotation = pivotA.rotation;
        Quaternion rotation2 = pivotB.rotation;
        Quaternion quaternion = Quaternion.Slerp(rotation, rotation2, fraction);
        if (showLines)
        {
            Debug.DrawLine(position, position + quaternion * Vector3.up * cornerRadius, Color.yellow);
            Debug.DrawLine(position, position + rotation * Vector3.up * cornerRadius, Color.red);
            Debug.DrawLine(position, position + rotation2 * Vector3.up * cornerRadius, Color.green);
        }
        Vector3 up3 = quaternion * Vector3.up;
        // The bot's up follows the blended normal, and it sits cornerRadius along that normal,
        // keeping it on a circle.
        bot.up = up3;
        Vector3 position4 = position + quaternion * Vector3.up * cornerRadius;
        bot.position = position4;
    }

    private void OnDrawGizmos()
    {
        // In the editor this previews the pose using the inspector fraction.
        UpdateMovement();
    }
}
