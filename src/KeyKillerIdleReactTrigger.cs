/*
 * While the player stays inside this trigger, a timer counts down. Each time it runs out with the
 * killer ready, the walk-under react plays if the player is more than 6 units away or has no key
 * following.
 */
using UnityEngine;

public class KeyKillerIdleReactTrigger : MonoBehaviour
{
    public KeyKiller keyKiller;

    /// <summary>
    /// The first entry reacts after 2 seconds. Leaving sets a 4 to 6 second wait, and each expiry
    /// restarts the timer at 6 to 10 seconds.
    /// </summary>
    float timer = 2f;
    bool playerInside;

    void Start()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            playerInside = false;
            timer = Random.Range(4f, 6f);
        }
    }
    void Update()
    {

        if (playerInside)
        {
            timer -= Time.deltaTime;

            Vector3 diff = keyKiller.transform.position - Globals.player.transform.position;
            if (timer <= 0f)
            {
                if (keyKiller.GetState() == KeyKiller.KeyKillerState.ready )
                {

                    if (diff.sqrMagnitude > 6f * 6f
                        || Globals.player.GetKeyFollowingPlayer() == null)
                    {
                        keyKiller.animationLogic.PlayPlayerWalkUnderReact();
                    }
                }
                timer = Random.Range(6f, 10f);
            }
        }
    }
}
