/*
 * A moving-ground zone that lives for activeDuration seconds and then destroys itself. Within size
 * of the player and with no obstacle hit between them, it registers itself through
 * SetForcedCustomMovingGround; leaving that range unregisters it. While registered, Update sets
 * the inherited velocity to point from the player toward the zone, scaled by distance and elapsed
 * time.
 */
using UnityEngine;

public class FallingMockupPullZone : MovingGround
{

    public AnimationCurve playerPullCurve;
    public AnimationCurve timePullCurve;
    public float size;

    public LayerMask obstacleLayer;
    public float maxPullForce;





    private bool _hasPlayer;

    [SerializeField]
    private float suckPower;
    public float activeDuration;
    private float _timer;

    void AddPlayer()
    {
        Globals.player.SetForcedCustomMovingGround(this);
        _hasPlayer = true;
    }

    void RemovePlayer()
    {
        Globals.player.SetForcedCustomMovingGround(null);
        _hasPlayer = false;
    }

    void Update()
    {
        _timer += Time.deltaTime;
        if (_timer > activeDuration)
        {
            if (_hasPlayer)
                RemovePlayer();
            Destroy(gameObject);
            return;
        }

        // Holds the plain distance between the Flattened positions, compared directly with size.
        float distanceToPlayerSquared = Vector3.Distance(transform.position.Flattened(), Globals.player.transform.position.Flattened());
        if (distanceToPlayerSquared < size)
        {
            Vector3 dirToPlayer = (Globals.player.transform.position - transform.position).normalized;
            dirToPlayer.y = 0;

            bool hasWall = Physics.Raycast(transform.position + Vector3.up + dirToPlayer, dirToPlayer, size, obstacleLayer, QueryTriggerInteraction.Ignore);
            if (!_hasPlayer && !hasWall)
                AddPlayer();
        }
        else if (_hasPlayer)
        {
            RemovePlayer();
        }

        if (_hasPlayer)
        {
            Vector3 dirToPlayer = (transform.position.Flattened() - Globals.player.transform.position.Flattened()).normalized;

            // InverseLerp maps distance size to 0 and distance 0 to 1, so size 10 and distance 2.5
            // read the pull curve at 0.75.
            float force = playerPullCurve.Evaluate(Mathf.InverseLerp(size, 0, distanceToPlayerSquared)) * maxPullForce * timePullCurve.Evaluate(_timer);
            velocity = dirToPlayer * force;
        }
    }
}
