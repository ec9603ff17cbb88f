/*
 * Sets a random animation speed between animSpeedLow and animSpeedHigh once at start. It falls
 * back to this object's Animator if none is assigned.
 */
using UnityEngine;

public class DrillBitAnimator : MonoBehaviour
{
    public float animSpeedLow = 0.5f;
    public float animSpeedHigh = 1.2f;

    [SerializeField]
    private Animator animator;

    private static readonly int AnimSpeed = Animator.StringToHash("animSpeed");

    private void Start()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        animator.SetFloat(AnimSpeed, Random.Range(animSpeedLow, animSpeedHigh));
    }
}
