/*
 * On Awake, parents this object under target's Lift liftBlock, under its MultiOrbLift, or under
 * target itself, in that order of precedence; an unset target leaves it unchanged.
 */
using UnityEngine;

public class AttachToObject : MonoBehaviour
{
    public Transform target;

    private void Awake()
    {
        if (target != null)
        {
            Lift lift = target.GetComponent<Lift>();
            MultiOrbLift multiLift = target.GetComponent<MultiOrbLift>();

            if (lift != null)
            {
                transform.parent = lift.liftBlock.transform;
            }

            else if (multiLift != null)
            {
                transform.parent = multiLift.transform;
            }

            else
            {
                transform.parent = target;
            }
        }
    }
}
