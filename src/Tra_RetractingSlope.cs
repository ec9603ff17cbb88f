/*
 * Retracts a slope the first time the player enters any of the triggers. It plays the exit
 * animation, dust, sound and rumble, and enables a door. After 0.5 s it disables the wall
 * colliders and this component. LoadCompleted jumps to the same end state at once.
 */
using UnityEngine;

using Gameplay;


public class Tra_RetractingSlope : MonoBehaviour
{
    public CollisionEvents[] triggers;
    public Collider[] walls;
    public Animator animator;
    public ParticleSystem vfx_dust;
    public GameObject doorToEnable_obj;

    private bool goDown;
    private float timer;

    [Space]
    public AudioSourceController starAud;

    [Space]
    public RumbleSettings rumbleRetracting;

    void Start()
    {
        for (int i = 0; i < triggers.Length; ++i)
        {
            triggers[i].OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
        }

        // Keeps the animator state if the object is deactivated.
        animator.keepAnimatorStateOnDisable = true;
    }

    public void LoadCompleted()
    {
        animator.Play("endState");

        goDown = true;
        
        doorToEnable_obj.SetActive(true);
        
        for (int i = 0; i < walls.Length; ++i)
        {
            walls[i].enabled = false;
        }
        // Disabling stops Update. The handlers stay subscribed, so goDown is what blocks them from
        // running again.
        this.enabled = false;
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        // Stops repeat entries from replaying the effects.
        if (goDown)
            return;

        if (coll == Globals.player.collider)
        {
            goDown = true;

            animator.SetTrigger("exit");            
            vfx_dust.Play();
            Audio.Play(starAud, this);

            RumbleManager.Rumble(rumbleRetracting, gameObject);

            doorToEnable_obj.SetActive(true);
        }
    }

    void Update()
    {
        if (goDown)
        {
            timer += Time.deltaTime;

            // The walls stay solid for half a second after the retraction starts.
            if (timer > 0.5f)
            {
                for (int i = 0; i < walls.Length; ++i)
                {
                    walls[i].enabled = false;
                }
                this.enabled = false;
            }
        }
    }
}
