/*
 * Holds a covered orb container until an orb bot attaches. Then it hides the container and reports
 * the bot's orb instead. OrbBotAttached is the only transition, and nothing here returns it to
 * idle.
 */
using UnityEngine;

public class EndChapterSocket : MonoBehaviour
{
    public OrbSwitchForLiftAnimation orbContainerWithCover;
    public Transform orbBotAttachPoint;

    enum MyState
    {
        idle,
        orbBotAttached,
    }
    MyState myState;

    OrbBotWingedCreature attached_orbBotWingedCreature;

    void Start()
    {
       
    }

    public bool IsIdle()
    {
        return myState == MyState.idle;
    }

    public bool IsOrbBotAttached()
    {
        return myState == MyState.orbBotAttached;
    }

    /// <summary>
    /// Stores the creature, hides the covered container and switches the state in one call.
    /// </summary>
    public void OrbBotAttached(OrbBotWingedCreature orbBotWingedCreature)
    {
        this.attached_orbBotWingedCreature = orbBotWingedCreature;
        orbContainerWithCover.gameObject.SetActive(false);

        myState = MyState.orbBotAttached;
    }

    /// <summary>
    /// Uses Unity object truthiness, so a missing or destroyed creature falls back to the covered
    /// container's orb.
    /// </summary>
    public Orb GetOrbOnSocket()
    {
        if (attached_orbBotWingedCreature)
        {
            return attached_orbBotWingedCreature.orbBot.orbContainer.GetOrb();
        }
        else
        {
            return orbContainerWithCover.orbContainer.GetOrb();
        }
    }
    void Update()
    {
        switch (myState)
        {
            default:
                break;
        }
    }
}
