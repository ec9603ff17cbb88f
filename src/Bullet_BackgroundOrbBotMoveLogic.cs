/*
 * When the player enters this trigger and no walk is running, it waits initialDelay seconds and
 * then snaps followTransform to each target in turn. Each target is held for its timeTowardTarget
 * entry; after the last one the walk ends and can be started again.
 */
using UnityEngine;

public class Bullet_BackgroundOrbBotMoveLogic : MonoBehaviour
{
    public Transform followTransform;
    public Transform[] targets;
    public float[] timeTowardTarget;
    public float initialDelay = 2;

    int walkId;
    bool walkIsActive;
    bool started;
    void Start()
    {
       
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider && !walkIsActive)
            started = true;
    }

    float walkTimer;
    void Update()
    {
        if (started)
        {
            walkTimer += Time.deltaTime;
            if (walkTimer > initialDelay)
            {
                walkIsActive = true;
                walkId = 0;
                followTransform.position = targets[0].position;
                walkTimer = 0;
                started = false;
            }
        }

        if (walkIsActive)
        {
            walkTimer += Time.deltaTime;
            // timeTowardTarget is indexed alongside targets and needs an entry for each one. For
            // example, times [1, 3] give a jump to the second target after 1 s and the end of the
            // walk 3 s later.
            if (walkTimer > timeTowardTarget[walkId])
            {
                walkTimer = 0;
                walkId++;
                if (walkId == targets.Length)
                {
                    walkIsActive = false;
                    return;
                }

                followTransform.position = targets[walkId].position;
            }
        }
    }
}
