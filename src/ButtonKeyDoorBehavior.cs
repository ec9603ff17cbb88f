/*
 * Handles a floor button the player steps onto and stomps. Trigger events track whether the
 * player's collider is inside. Each Update turns that into step-on or step-off animator triggers
 * and adds or removes the button from the player's stompables. While stepped on, any frame with an
 * active stomp event fires the activate trigger and plays the particles.
 */
using UnityEngine;

public class ButtonKeyDoorBehavior : MonoBehaviour, iStompable 
{
	public CollisionEvents trigger;
	public CollisionEvents triggerExit;
	
	public ParticleSystem particleSystem;
	
	private Animator anim;
	private bool _steppedOn = false;
	
	private bool pathIsActive;
	private bool playerInside;
	
	void Awake()
	{
		anim = GetComponent<Animator>();
		trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
		triggerExit.OnTriggerExitEvent +=Trigger_OnTriggerExitEvent;
		
		pathIsActive = true;
	}
	
	void Trigger_OnTriggerEnterEvent (Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInside = true;
		}
	}
	
	void Trigger_OnTriggerExitEvent (Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInside = false;
		}
	}
	
	void OnTriggerExit(Collider col)
	{
		if (col == Globals.player.collider)
			playerInside = false;
	}
	
	/// <summary>
	/// Animator triggers fire only on transitions, so each step on or off is sent once, together
	/// with a single add or remove on the player.
	/// </summary>
	void UpdateStepOn()
	{
		if (!_steppedOn && playerInside && pathIsActive)
		{
			_steppedOn = true;
			
			anim.SetTrigger("_StepOn");
			Globals.player.AddInsideStompable(this);
		}
		else if (_steppedOn && !playerInside)
		{
			_steppedOn = false;
			
			anim.SetTrigger("_StepOff");
			Globals.player.RemoveStompable(this);
		}
	}
	
	void Update () 
	{
		UpdateStepOn();
		// This fires on every frame the player reports an active stomp event while the button is
		// stepped on.
		if (Globals.player.GetStompEventActive() && _steppedOn)
		{
			anim.SetTrigger("_Activate");
			particleSystem.Play();
		}
	}
	
	public bool ShowHover()
	{
		return _steppedOn;
	}
	
	public bool IsStompEnabled()
	{
		return _steppedOn;
	}

	public bool AlwaysAllowForwardJumpingStomp()
	{
		return false;
	}

    public PlayerAnimation.StompType GetStompType()
    {
        return PlayerAnimation.StompType.standard;
    }

    public void IStartedAStomp()
    {
    }
}
