/*
 * Slides this object toward targetPos while an orb sits in orbSwitch and back toward startPos once
 * it is removed, ramping speed from zero up to moveSpeed over easeInTime after each change.
 */
using UnityEngine;

public class OrbGrabberMover : MonoBehaviour
{
    public Transform startPos;
    public Transform targetPos;
    public OrbSwitch orbSwitch;
    public float moveSpeed = 5;
    public float easeInTime = 1.0f;
    /// <summary>
    /// Starting at 100 gives full speed from the first frame, before any switch event.
    /// </summary>
    private float timerSinceStateChange = 100;


    private bool switchActive;

    void Start()
    {
        orbSwitch.orbAttached += OrbSwitch_orbAttached;
        orbSwitch.orbDetached += OrbSwitch_orbDetached;
    }

    private void OrbSwitch_orbAttached()
    {
        switchActive = true;
        timerSinceStateChange = 0.0f;
    }

    private void OrbSwitch_orbDetached()
    {
        switchActive = false;
        timerSinceStateChange = 0.0f;
    }

    // Update is called once per frame
    void Update()
    {
        timerSinceStateChange += Time.deltaTime;
        // Example: with easeInTime 1, half a second after a change speedFrac is 0.5, so at
        // moveSpeed 5 the object moves 2.5 units per second.
        float speedFrac = Mathf.InverseLerp(0, easeInTime, timerSinceStateChange);

        if (switchActive)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPos.position, Time.deltaTime * moveSpeed * speedFrac);
        }
        else
        {
            transform.position = Vector3.MoveTowards(transform.position, startPos.position, Time.deltaTime * moveSpeed * speedFrac);
        }
    }
}
