/*
 * In Start, every animator in pickupAnimators gets animSpeedActive when startAsActive is set, and
 * animspeedIdle otherwise. The defaults are 1 and 0.25. Speeds are set only once, so later changes
 * to these fields have no effect.
 */
using UnityEngine;

public class OrbPickupTest : MonoBehaviour
{
	public Animator[] pickupAnimators;
	public bool startAsActive;
	public float animSpeedActive = 1f;
	public float animspeedIdle = 0.25f;

	void Awake()
	{
		
	}

    void Start()
    {
        if (startAsActive)
        {
	        for (int i = 0; i < pickupAnimators.Length; i++)
	        {
		        pickupAnimators[i].speed = animSpeedActive;
	        }
        }
        else
        {
	        for (int j = 0; j < pickupAnimators.Length; j++)
	        {
		        pickupAnimators[j].speed = animspeedIdle;
	        }
        }
    }
}
