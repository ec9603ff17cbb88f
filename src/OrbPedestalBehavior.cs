/*
 * Fires the child animator's _activate trigger when a layer-8 collider enters this trigger, and
 * _deactivate when one leaves. The _isOpen flag stops either trigger from repeating while the
 * pedestal is already in that state.
 */
using UnityEngine;

public class OrbPedestalBehavior : MonoBehaviour
{
	private Animator anim;
	private SphereCollider trigger;
	
	private bool _isOpen;
	
	void Awake()
	{
		anim = GetComponentInChildren<Animator>();
		trigger = GetComponent<SphereCollider>();
	}

	void OnTriggerEnter(Collider col)
	{
		if (col.gameObject.layer == 8 && _isOpen == false)
		{
			anim.SetTrigger("_activate");
			_isOpen = true;
		}
	}

	private void OnTriggerExit(Collider col)
	{
		if (col.gameObject.layer == 8 && _isOpen)
		{
			anim.SetTrigger("_deactivate");
			_isOpen = false;
		}
	}
}
