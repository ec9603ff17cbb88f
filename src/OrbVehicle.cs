using UnityEngine;

public class OrbVehicle : MonoBehaviour
{
    public PullPhysicsOrb pullPhysicsOrb;
    public OrbVehicleCollision[] collisionCheckers;
    private Vector3 _moveDelta;
    private Vector3 _externalForce;

    [Header("Movement")]
    public float moveForce = 2f;

    public MovingGround movingGround;
    private Rigidbody _rigidBody;
    private Vector3 _prevPos;
    public float maxMoveSpeed;
    public float wallRepelForce;
    [Range(0f, 1f)]
    public float drag;
    [Range(0f, 1f)]
    public float driftCorrection = 0.5f;

    [Header("Hover")]
    public float hoverSpeed;
    public float hoverAmount; // how high does the hover of the ball fluctuate?
    private float _initialHeight;

    void Start()
    {
        _rigidBody = GetComponent<Rigidbody>();

        foreach (var collisionChecker in collisionCheckers)
        {
            collisionChecker.onProximity += OnProximity;
        }

        _prevPos = _rigidBody.transform.position;
        _initialHeight = transform.position.y;
    }

    private void OnProximity(Vector3 sensorPosition, Vector3 hitPoint, float proximity)
    {
        // Unit vector pointing from the wall hit toward the sensor, so forces along it push the
        // vehicle away from the wall.
        var dir = (sensorPosition - hitPoint).normalized;

        //Velocity in the direction towards the wall
        //= The dot product between the vehicle velocity and the direction-towards-wall
        //  * -1 because, ideally we only want to calculate velocity
        //  if the vehicle is moving towards the wall
        //Might as well clamp this at 0 because we don't want to take
        //  negative velocites away from the wall
        //And with yeet we don't want to change velocity randomly for no reason
        //because it's annoying to force the vehicle in the direction they're going
        var distToWall = Mathf.Max(Vector3.Dot(dir * -1f, _rigidBody.velocity), 0f);

        // Push scales with closeness (0 at checkDistance, 1 at contact) and with approach speed,
        // so a vehicle sliding parallel to or away from a wall gets no push.
        _rigidBody.AddForceAtPosition(wallRepelForce * proximity * distToWall * dir, sensorPosition);
        Debug.DrawLine(hitPoint, hitPoint + Vector3.up * 5f, Color.magenta);
        Debug.DrawLine(sensorPosition, sensorPosition + dir * proximity * wallRepelForce, Color.blue);
    }

    void FixedUpdate()
    {
        // While the player is off the mover the vehicle is held still and _prevPos is kept
        // current, so the first frame back does not report a jump as velocity.
        if (!movingGround.playerOnMover)
        {
            _rigidBody.velocity = Vector3.zero;
            _prevPos = _rigidBody.transform.position;
            movingGround.velocity = Vector3.zero;
            return;
        }

        var force = pullPhysicsOrb.GetPullbackForce() * moveForce * pullPhysicsOrb.GetPullDirection();

        if (_rigidBody.velocity.magnitude > 0)
        {
            //Angle between the driving force and current velocity
            var velocityDot = Vector3.Dot(force.normalized, _rigidBody.velocity.normalized);

            // 1 when stopped, 0 at maxMoveSpeed; e.g. maxMoveSpeed 10 and speed 5 gives 0.5.
            var speedFactor = Mathf.InverseLerp(maxMoveSpeed, 0f, _rigidBody.velocity.magnitude);
            // Force pulling against the current velocity (dot -1) keeps full strength, while force
            // along it is scaled down by speedFactor, so braking is never weakened near top speed.
            force *= Mathf.Lerp(speedFactor, 1f, Mathf.InverseLerp(1f, -1f, velocityDot));
        }

        if (pullPhysicsOrb.GetPullbackForce() < 0.25f)
        {
            // A weak pull counts as letting go: the pull force is replaced by drag opposing
            // velocity.
            force = _rigidBody.velocity * (drag * -1);

        }
        else
        {
            // Drift correction is skipped when velocity already points along the force.
            if (Vector3.Dot(force.normalized, _rigidBody.velocity.normalized) < 0.99f)
            {
                var turnForce = Vector3.Cross(force, Vector3.up);
                var diff = Vector3.Dot(turnForce.normalized, _rigidBody.velocity.normalized * -1f);
                turnForce *= Mathf.Sign(diff);
                // Sideways correction is largest when velocity is along the force line and fades
                // to 0 as velocity turns fully sideways to it.
                var driftAmount = Mathf.Lerp(_rigidBody.velocity.magnitude * driftCorrection, 0, Mathf.Abs(diff));
                force += driftAmount * turnForce;

                Debug.DrawLine(transform.position + Vector3.up, transform.position + Vector3.up + driftAmount * turnForce, new Color(1f, 0.44f, 0f)); // orange
                Debug.DrawLine(transform.position + Vector3.up, transform.position + Vector3.up + force, Color.yellow);
            }
        }

        _rigidBody.AddForce(force);


        //Just decorating
        var newPosition = transform.position;
        // Height is set directly each step, so vertical forces never move the vehicle off this
        // bob.
        newPosition.y = _initialHeight + hoverAmount * Mathf.Sin(Time.time * hoverSpeed);
        _rigidBody.MovePosition(newPosition);


        _rigidBody.velocity = Vector3.ClampMagnitude(_rigidBody.velocity, maxMoveSpeed);
        // Reports the actual displacement rate plus the orb's own velocity to the ground mover.
        movingGround.velocity = (_rigidBody.transform.position - _prevPos) / Time.deltaTime + pullPhysicsOrb.velocity;

        _prevPos = _rigidBody.transform.position;
    }
}
