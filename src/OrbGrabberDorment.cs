using UnityEngine;

public class OrbGrabberDorment : MonoBehaviour
{
    public Animator myAnimator;

    private static readonly int speed = Animator.StringToHash("speed");

    // Start is called before the first frame update
    void Start()
    {
        myAnimator.keepAnimatorStateOnDisable = true;

        // we don't want floats ranging from -0.2 to 0.2 here
        float randomSpeed = Random.Range(-1.2f, 1.2f);
        if (randomSpeed > -0.2f && randomSpeed < 0.2f)
            randomSpeed = Mathf.Sign(randomSpeed) * 0.2f;

        myAnimator.SetFloat(speed, randomSpeed );
    }

}
