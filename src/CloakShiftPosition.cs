/*
 * Steps an object along a looping list of transforms, or a second list once enabled. Each Shift
 * call starts a blend from the previous point to the next. Update lerps position and slerps
 * rotation through shiftCurve over 0.65 s, scaled by cloakSpeedScale. It also spins rotateThis and
 * sets an animator speed from the cloak fraction. Shift is ignored until autoStart or the player
 * entering makeActiveTrigger activates it, and LoadIntoPosition places the object directly at a
 * stored point.
 */
using BitCode;
using UnityEngine;

public class CloakShiftPosition : MonoBehaviour
{
    private static readonly int _speed = Animator.StringToHash("_speed");
    public bool autoStart = true;
    public Transform[] targets;
    public Transform[] secoundRoute_targets;
    public AnimationCurve shiftCurve;
    public CollisionEvents makeActiveTrigger;
    public Transform rotateThis;
    public Animator animator;

    int goToTargetIndex;
    /// <summary>
    /// Starting at 100 keeps the blend in Update from running until the first Shift.
    /// </summary>
    float timer = 100;
    bool shiftingActive = false;
    CloakToggleObject cloakToggleObject;
    bool secondRouteEnabled;

    void Start()
    {
        if (autoStart)
            shiftingActive = true;

        if (makeActiveTrigger)
        {
            makeActiveTrigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        }

        // Update uses cloakToggleObject without a null check, so this object must have one.
        cloakToggleObject = GetComponent<CloakToggleObject>();
    }

    public void LoadIntoPosition(bool secondRoute, int targetIndex)
    {
        if (secondRoute)
        {
            secondRouteEnabled = true;
            transform.position = secoundRoute_targets[targetIndex].position;
            transform.rotation = secoundRoute_targets[targetIndex].rotation;
        }
        else
        {
            transform.position = targets[targetIndex].position;
            transform.rotation = targets[targetIndex].rotation;
        }
        // The loaded point becomes goToTargetIndex, so the next Shift moves on to the point after
        // it.
        goToTargetIndex = targetIndex;
    }
    public void EnableSecondRoute()
    {
        secondRouteEnabled = true;
        // The next Shift raises this to 1 and blends from element 0 to element 1 of the second
        // route.
        goToTargetIndex = 0;
    }

    public void Shift()
    {
        if(!shiftingActive)
            return;

        Transform[] myTargets = targets;
        if (secondRouteEnabled)
            myTargets = secoundRoute_targets;

        goToTargetIndex++;
        // The index wraps; with 3 targets, index 2 goes to 0.
        if(goToTargetIndex >= myTargets.Length)
            goToTargetIndex = 0;
        timer = 0;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (rotateThis)
        {
            Vector3 e = rotateThis.localRotation.eulerAngles;
            // Spins 5.5 degrees per second when fully cloaked and not at all when uncloaked.
            e.y += (Time.deltaTime * 5.5f) * cloakToggleObject.GetCloakedFrac();
            rotateThis.localRotation = Quaternion.Euler(e);
        }

        if (animator)
        {
            float f = cloakToggleObject.GetCloakedFrac();
            if(!cloakToggleObject.IsPlayerInsideWithCloakOrb())
                f = 0;
            // The animator speed is 0.05 when uncloaked or when the player is not inside with the
            // cloak orb, rising to 0.75.
            float speed = Mathf.Lerp(0.05f, 0.75f, f);

            animator.SetFloat(_speed, speed);
        }

        // With cloakSpeedScale 1 the blend completes at 0.65 s; later frames up to 2 s keep
        // rewriting the end pose of the curve.
        if (timer < 2)
        {
            Transform[] myTargets = targets;
            if (secondRouteEnabled)
                myTargets = secoundRoute_targets;

            float t = Mathf.InverseLerp(0, 0.65f, timer * cloakToggleObject.cloakSpeedScale);
            t = shiftCurve.Evaluate(t);

            // The previous index wraps to the last element, so a shift to index 0 starts from the
            // last point.
            int curTarget = goToTargetIndex - 1;
            if (curTarget < 0)
                curTarget = myTargets.Length - 1;

            Vector3 startP = myTargets[curTarget].position;
            Vector3 endP = myTargets[goToTargetIndex].position;
            transform.position = Vector3.Lerp(startP, endP, t);
            transform.rotation = Quaternion.Slerp(myTargets[curTarget].rotation, myTargets[goToTargetIndex].rotation, t);
        }
    }

    void OnOtherTriggerEnter(Collider collider)
    {
        if(collider == Globals.player.collider)
            shiftingActive = true;
    }

}
