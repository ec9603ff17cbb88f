using UnityEngine;

/// <summary>
/// Measures how fast this object moves (units per second, from its position change each frame),
/// for audio that follows the motion.
/// </summary>
public class AudioMove : MonoBehaviour
{
    private Vector3 lastPosition;
    private float currentSpeed;
    private bool hasLastPosition;

    private void OnEnable()
    {
        hasLastPosition = false;
        currentSpeed = 0f;
    }

    /// <summary>
    /// Late, so the movement of this frame has happened.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 position = transform.position;
        float dt = Time.deltaTime;
        if (hasLastPosition && dt > 0f)
        {
            currentSpeed = (position - lastPosition).magnitude / dt;
        }
        lastPosition = position;
        hasLastPosition = true;
    }

    public float GetCurrentSpeed()
    {
        return currentSpeed;
    }
}
