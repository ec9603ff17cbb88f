/*
 * Turns off the door's colliders while the cloak object is uncloaked and its reference point lies
 * within distanceRequirement of the door. The cloak object's optional collider is turned off in
 * that case too. Otherwise the door colliders are on, and the cloak object's collider is on only
 * while it is uncloaked.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CloakObjectDoor : MonoBehaviour
{
    public float distanceRequirement = 0.1f;
    public Transform doorTransform;
    public CloakToggleObject cloakObject;
    public Collider cloakObjectCollidersToDisable;
    public Transform useThisForDistanceTestInsteadOfCollider;
    public bool ignoreDistanceOnlyUseCloakState;

    public bool ignoreY = true;
    public bool enableColliderInStart;

    /// <summary>
    /// Gathered once in Start from this object and its children.
    /// </summary>
    Collider[] myColliders;

    void Start()
    {
        myColliders = GetComponentsInChildren<Collider>();

        if (enableColliderInStart)
        {
            for (int i = 0, cnt = myColliders.Length; i < cnt; i++)
            {
                myColliders[i].enabled = true;
            }
        }

        if (doorTransform == null)
            doorTransform = transform;
    }

    void Update()
    {
        // The offset stays zero when neither reference is set, so only the cloak state decides.
        Vector3 distFromCloakObject = Vector3.zero;
        if (useThisForDistanceTestInsteadOfCollider)
            distFromCloakObject = useThisForDistanceTestInsteadOfCollider.position - doorTransform.position;
        else if (cloakObjectCollidersToDisable)
            distFromCloakObject = cloakObjectCollidersToDisable.transform.position - doorTransform.position;
        if (ignoreDistanceOnlyUseCloakState)
            distFromCloakObject = Vector3.zero;

        // With ignoreY, only the horizontal offset counts, so height differences don't block
        // opening.
        if (ignoreY)
            distFromCloakObject.y = 0;

        // With distanceRequirement 0.1, the squared offset must be below 0.01, meaning within 0.1
        // units.
        if (!cloakObject.IsCloaked() && distFromCloakObject.sqrMagnitude < distanceRequirement * distanceRequirement)
        {
            if (cloakObjectCollidersToDisable)
                cloakObjectCollidersToDisable.enabled = false;
            for (int i = 0, cnt = myColliders.Length; i < cnt; i++)
                myColliders[i].enabled = false;
        }
        else
        {
            for (int i = 0, cnt = myColliders.Length; i < cnt; i++)
                myColliders[i].enabled = true;
            if (cloakObjectCollidersToDisable)
                cloakObjectCollidersToDisable.enabled = !cloakObject.IsCloaked();
        }
    }
}
