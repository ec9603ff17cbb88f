/*
 * Makes a platform hover above its start position until a pressure plate is pressed, then eases it
 * back down to that start. When the plate goes down, the handler saves the platform's current
 * bobbing position and switches to the descent state that Update plays out.
 */
using UnityEngine;

public class SuperJumpPlatformAnimator : MonoBehaviour
{
    public Transform platformTransform;
    public float hoverDistance = 30f;
    public PressurePlateInteractive pressurePlateInteractive;

    Vector3 startPos;

    MyState myState;

    Vector3 posWhenMovedStarted;
    float moveDownTimer = 0f;

    private enum MyState
    {
        idle,
        movingDown,
        finished
    }

    void Start()
    {
        startPos = platformTransform.position;
        pressurePlateInteractive.plateDown += PressurePlateInteractive_plateDown;
    }

    private void PressurePlateInteractive_plateDown()
    {
        posWhenMovedStarted = platformTransform.position;
        myState = MyState.movingDown;
    }

    void Update()
    {
        switch (myState)
        {
            case MyState.idle:
                // Bobs one unit up and down around hoverDistance above the start, because the sine
                // stays within -1..1.
                platformTransform.position = startPos + hoverDistance * Vector3.up + Vector3.up * Mathf.Sin(Time.time * 0.7f);
                break;
            case MyState.movingDown:

                moveDownTimer += Time.deltaTime;

                // The timer maps 0..3 seconds onto 0..1, so 1.5 s gives 0.5, which SmoothStep then
                // eases so the descent starts and ends slowly.
                float frac = Mathf.InverseLerp(0f, 3f, moveDownTimer);
                frac = Mathf.SmoothStep(0f, 1f, frac);
                platformTransform.position = Vector3.Lerp(posWhenMovedStarted, startPos, frac);
                break;
            default:
                break;
        }
    }
}
