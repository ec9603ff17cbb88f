/*
 * Rotates a bridge in quarter steps on each press of the pressure plate. Each press advances
 * rotIndex through 0–3, fires the matching animator trigger and plays a sound with the index as
 * its direction parameter. Update times the rotation, unlocking the plate after rotationTime-0.2
 * seconds and allowing interaction after allowInteractionTime.
 */
using UnityEngine;

public class InvisibleBridgeRotater : MonoBehaviour
{
    public PressurePlateInteractive presurrePlateInteractive;
    public int startRotIndex = 0;

    public Transform attachPoint1;
    public Transform attachPoint2;

    Animator animator;
    /// <summary>
    /// Starts large so both Update checks count as already elapsed at load.
    /// </summary>
    private float timeSinceRotStarted = 1000.0f;
    private int rotIndex;

    void Start()
    {
        animator = GetComponent<Animator>();
        // Keeps the animator's pose when the object is disabled, so the bridge does not snap back.
        animator.keepAnimatorStateOnDisable = true;

        presurrePlateInteractive.plateDown += OnPressurePlateDown;

        rotIndex = startRotIndex;

        // Must exist before the first plate event, which sets it.
        paramDirection = new AudioParameter(bridgeRotatorSound, "direction", this);
    }

    int _rot90 = Animator.StringToHash("_rot90");
    int _rot180 = Animator.StringToHash("_rot180");
    int _rot270 = Animator.StringToHash("_rot270");
    int _rot360 = Animator.StringToHash("_rot360");

    public float rotationTime = 1.0f;
    public float allowInteractionTime = 0.5f;


    public AudioSourceController bridgeRotatorSound;
    private AudioParameter paramDirection;

    void OnPressurePlateDown()
    {
        timeSinceRotStarted = 0.0f;

        rotIndex++;
        // Wraps after 3. With startRotIndex 0 the first press gives index 1 and fires _rot180, and
        // the fourth press fires _rot90.
        if (rotIndex >= 4)
        {
            rotIndex = 0;
        }

        if (rotIndex == 0)
        {
            animator.SetTrigger(_rot90);
        }
        else if(rotIndex == 1)
        {
            animator.SetTrigger(_rot180);
        }
        else if (rotIndex == 2)
        {
            animator.SetTrigger(_rot270);
        }
        else if (rotIndex == 3)
        {
            animator.SetTrigger(_rot360);
        }

        if (bridgeRotatorSound)
        {
            paramDirection.Set(rotIndex);
            Audio.Play(bridgeRotatorSound, this);
        }
    }

    void Update()
    {
        timeSinceRotStarted += Time.deltaTime;

        //need to know how long the min-max rot transition time is.
        if (timeSinceRotStarted > (rotationTime-0.2f) && presurrePlateInteractive.GetIsLocked())
        {
            presurrePlateInteractive.Unlock(true);
        }

        if (timeSinceRotStarted > (allowInteractionTime) && presurrePlateInteractive.GetIsLocked() && presurrePlateInteractive.GetAllowInteraction() == false)
        {
            presurrePlateInteractive.AllowInteraction();
        }

    }
}
