using UnityEngine;

/// <summary>
/// Random speed and a random start phase keep nearby stalks out of sync.
/// </summary>
public class RandomizedStalkAnim : MonoBehaviour
{
    private Animator animCon;
    public float speedMin = 0.65f;
    public float speedMax = 2f;

    // Start is called before the first frame update
    void Start()
    {
        animCon = this.GetComponent<Animator>();
        animCon.speed = Random.Range(speedMin, speedMax);
        animCon.Play("stalk_wiggleLoop", -1, Random.Range(0.0f, 1.0f));
    }
}
