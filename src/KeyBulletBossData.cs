/*
 * Holds shared circle settings for keys and advances the circle angle by speed each frame, ahead
 * of default-order scripts.
 */
using UnityEngine;

[DefaultExecutionOrder(-1000)]
public class KeyBulletBossData : MonoBehaviour
{
    public int keysInCircle { get; set; } = 0;
    public float circleAngle { get; private set; } = 0;
    public float circleSpeed { get; set; } = 0;
    public float circleRadius { get; set; } = 2;

    private void Update()
    {
        circleAngle += circleSpeed * Time.deltaTime;
    }
}
