/*
 * Keeps this object glued to a target transform, either directly or keeping the offset it had from
 * the target at setup. The target comes from the inspector or, if that is unset, from a GUID
 * reference callback, and both paths run InitTransform. In relative mode, InitTransform parents a
 * helper object to the target at this object's current pose. The per-frame copy runs in Update or
 * LateUpdate depending on useLateUpdate.
 */
using UnityEngine;

public class TeleportFollow : MonoBehaviour
{
    public Transform target;
    public bool teleportRelativeToStartDifference = true;
    public GuidReference targetRef;
    public bool alsoUseRotation;
    public bool useLateUpdate;


    GameObject teleportTransform;

    void Awake()
    {
        if (target)
        {
            InitTransform();
            return;
        }

        targetRef.FetchGameObject(HandleGameObjectReceived);
    }

    private void InitTransform()
    {

        if (teleportRelativeToStartDifference)
        {
            // The child object inherits the target's movement, so copying its pose later
            // reproduces the starting offset.
            teleportTransform = new GameObject();
            teleportTransform.transform.parent = target;
            teleportTransform.transform.position = transform.position;
            teleportTransform.transform.rotation = transform.rotation;
        }
    }

    private void DoTheUpdate()
    {
        if (teleportRelativeToStartDifference)
        {
            if (!teleportTransform)
                return;

            transform.position = teleportTransform.transform.position;
            if (alsoUseRotation)
            {
                transform.rotation = teleportTransform.transform.rotation;
                return;
            }
        }
        else
        {

            // This mode checks for a missing target.
            if (!target)
                return;

            transform.position = target.position;
            if (alsoUseRotation)
            {
                transform.rotation = target.rotation;
            }
        }
    }

    void Update()
    {
        if(!useLateUpdate)
            DoTheUpdate();
    }

    private void LateUpdate()
    {
        if (useLateUpdate)
            DoTheUpdate();
    }

    private void HandleGameObjectReceived(GameObject obj)
    {
        target = obj.transform;
        InitTransform();
    }
}
