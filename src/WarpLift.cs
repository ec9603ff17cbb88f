using UnityEngine;

/// <summary>
/// A lift that runs along smoothPath between station 1 (path start) and station 2 (path end). It
/// leaves station 1 once an orb sits fully in its container and stays at station 2 until
/// MoveBackToStation1 sends it back. The ride follows moveCurve over moveTime seconds; a Rigidbody
/// on the lift is moved kinematically, and movingGround carries the lift's velocity to the player.
/// </summary>
public class WarpLift : MonoBehaviour
{
    private enum MyState
    {
        atStation1,
        movingToStation2,
        atStation2,
        movingToStation1,
    }

    public SmoothPath smoothPath;
    public AnimationCurve moveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public float moveTime = 4f;
    public OrbContainer orbContainer;
    public MovingGround movingGround;

    [Header("Audio")]
    public AudioSourceController audMove;

    private MyState myState = MyState.atStation1;
    /// <summary>
    /// Time fraction of the ride, 0 at station 1 and 1 at station 2.
    /// </summary>
    private float progress;
    private Rigidbody myRigidbody;
    private Vector3 prevPos;

    private void Start()
    {
        myRigidbody = GetComponent<Rigidbody>();
        MoveTo(0f);
        prevPos = transform.position;
    }

    /// <summary>
    /// Sends the lift back from wherever it is; it does nothing at or on the way to station 1.
    /// </summary>
    public void MoveBackToStation1()
    {
        if (myState == MyState.atStation1 || myState == MyState.movingToStation1)
        {
            return;
        }
        myState = MyState.movingToStation1;
        Audio.Play(audMove, this);
    }

    private void FixedUpdate()
    {
        float dt = Time.deltaTime;
        switch (myState)
        {
            case MyState.atStation1:
                if (orbContainer != null && orbContainer.OrbFullyInPlace())
                {
                    myState = MyState.movingToStation2;
                    Audio.Play(audMove, this);
                }
                break;

            case MyState.movingToStation2:
                progress = moveTime > 0f ? Mathf.Clamp01(progress + dt / moveTime) : 1f;
                MoveTo(moveCurve.Evaluate(progress));
                if (progress >= 1f)
                {
                    myState = MyState.atStation2;
                }
                break;

            case MyState.movingToStation1:
                progress = moveTime > 0f ? Mathf.Clamp01(progress - dt / moveTime) : 0f;
                MoveTo(moveCurve.Evaluate(progress));
                if (progress <= 0f)
                {
                    myState = MyState.atStation1;
                }
                break;
        }

        if (movingGround != null)
        {
            bool moving = myState == MyState.movingToStation2 || myState == MyState.movingToStation1;
            movingGround.velocity = moving && dt > 0f ? (transform.position - prevPos) / dt : Vector3.zero;
        }
        prevPos = transform.position;
    }

    private void MoveTo(float t)
    {
        if (smoothPath == null)
        {
            return;
        }
        Vector3 pos = smoothPath.GetPosition(t);
        Quaternion rot = smoothPath.GetRotation(t);
        if (myRigidbody != null && myRigidbody.isKinematic)
        {
            myRigidbody.MovePosition(pos);
            myRigidbody.MoveRotation(rot);
        }
        else
        {
            transform.SetPositionAndRotation(pos, rot);
        }
    }
}
