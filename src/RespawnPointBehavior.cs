/*
 * Caches a child Animator in Awake; Update does nothing each frame.
 */
using UnityEngine;

public class RespawnPointBehavior : MonoBehaviour
{
	private Animator anim;
	private bool _hasAmber;
	
	void Awake()
	{
		anim = GetComponentInChildren<Animator>();
	}

	void Update()
	{
	}
}
