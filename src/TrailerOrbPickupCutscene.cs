/*
 * Stages an orb pickup cutscene. Start hides the real orb container, poses several animators and
 * attaches an orb from Cheat.instance to a separate container. It can also retarget the camera and
 * halves the fog alpha. After the player enters the first trigger, Update freezes them at a dummy
 * transform and plays the grab animation. Past 7.6 s with no carried orb, the container starts the
 * pickup. Once the animation has stopped and more than 4 s have passed, the player is unfrozen.
 * LateUpdate keeps the player pinned during APPROACH and moves camTarget from the orb toward the
 * player's head as pickUpFrac rises.
 */
using UnityEngine;

using Gameplay;

public class TrailerOrbPickupCutscene : MonoBehaviour
{
    [SerializeField] GameObject _realOrbContainer = null;
    [SerializeField] OrbContainer _trailerOrbContainer = null;
    [SerializeField] Animator _pedestalAnimator = null;
    [SerializeField] Animator _ringAnimator = null;
    [SerializeField] Animator _roomAnimator = null;
    [SerializeField] Animator _bridgeAnimator = null;
    [SerializeField] Animator _extraAnimator = null;
    [SerializeField] Transform _playerDummyTransform = null;
    [SerializeField] CollisionEvents _firstTrigger = null;
    [SerializeField] bool useGreenOrbInstead;
    [SerializeField] bool useOrbCameraInstead;
    [SerializeField] Transform camTarget;
    [SerializeField] GameObject cameraTriggerToDisable;
    [SerializeField] GameObject cameraTriggerToDisable2;

    [SerializeField] GameObject disableMesh;

    [SerializeField] GuidReference fogVolume_ref;

    enum State
    {
        NOTHING,
        APPROACH,
        DONE,
    }
    State _state;
    float _timer;
    bool _enteredFirstTrigger;

    Orb orb;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        _realOrbContainer.SetActive(false);

        _roomAnimator.gameObject.SetActive(false);

        // Starts the pedestal state at normalized time 1.0, so it shows that state's last frame.
        _pedestalAnimator.Play("New State 3", 0, 1.0f);

        _bridgeAnimator.Play("extended Idle");

        _ringAnimator.Play("Room Open");

        _firstTrigger.OnTriggerEnterEvent += FirstTriggerEnter;

        // orbs[0] is the default. With useGreenOrbInstead, orbs[1] is used and orbs[0] is hidden.
        orb = Cheat.instance.orbs[0];
        if(useGreenOrbInstead)
        {
            orb = Cheat.instance.orbs[1];
            Cheat.instance.orbs[0].gameObject.SetActive(false);
        }
        _trailerOrbContainer.AttachOrb(orb);
        // The orb follows the container's attach point.
        orb.SetTransformToFollow(_trailerOrbContainer.orbAttachPos);

        if(useOrbCameraInstead)
        {
            Globals.cameraScript.SetCameraTarget(camTarget);
            cameraTriggerToDisable.SetActive(false);
            cameraTriggerToDisable2.SetActive(false);
        }

        if(disableMesh)
            disableMesh.SetActive(false);

        if(fogVolume_ref.gameObject)
        {
			// Color is a struct, so the alpha is halved on a copy that is then written back.
			Color c =fogVolume_ref.gameObject.GetComponentNoAlloc<FogVolume>().color;
			c.a *= 0.5f;
			
			fogVolume_ref.gameObject.GetComponentNoAlloc<FogVolume>().color = c;
        }
		
    }

    void FirstTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            _enteredFirstTrigger = true;
        }
    }

    void Update()
    {
        switch (_state)
        {
            case State.NOTHING:
                if (_enteredFirstTrigger)
                {
                    _state = State.APPROACH;

                    Globals.player.Freeze();
                    Globals.player.FreezePhysics();
                    Globals.player.playerAnimation.PlayTrailerOrbGrabCutscene();

                    _extraAnimator.Play("Start");
                    // Update(0) applies the Start pose this same frame.
                    _extraAnimator.Update(0.0f);

                    Globals.player.transform.position = _playerDummyTransform.position;
                    Globals.player.playerAnimation.transform.rotation = _playerDummyTransform.rotation;
                    // The look target is 10 units along -z from the player.
                    Globals.player.SetDesiredLookAt(Globals.player.transform.position + new Vector3(0f, 0f, -10f));

                    // The player's animation component stays off until the pickup begins.
                    Globals.player.playerAnimation.enabled = false;
                }
                break;

            case State.APPROACH:
                _timer += Time.deltaTime;

                bool playing = Globals.player.playerAnimation.IsPlayingOrTransitioningToState("OrbGrabCutscene");

                if (playing)
                {
                    Globals.player.playerAnimation.transform.rotation = _playerDummyTransform.rotation;
                }

                // Unfreezing needs the grab animation to be finished and more than 4 s in this
                // state.
                if (!playing && _timer > 4.0f)
                {
                    _state = State.DONE;
                    Globals.player.UnFreeze();
                    Globals.player.UnFreezePhysics();
                }

                // This is checked only while in APPROACH. It passes the current distance from the
                // container to the player.
                if (Globals.player.GetCarriedOrb() == null && _timer > 7.6f)
                {
                    _trailerOrbContainer.StartPickUpOrb((_trailerOrbContainer.transform.position - Globals.player.transform.position).magnitude);
                    Globals.player.playerAnimation.enabled = true;
                }
                break;

            case State.DONE:
                break;
        }
    }

    void LateUpdate()
    {
        if (_state == State.APPROACH)
        {
            // Re-pins the player after Update so their position stays on the dummy during
            // APPROACH.
            Globals.player.transform.position = _playerDummyTransform.position;
        }

        if (Globals.player.GetCarriedOrb())
        {
            // Rises at 3 per second, so it takes a third of a second to reach 1 once an orb is
            // carried.
            pickUpFrac = Mathf.MoveTowards(pickUpFrac, 1.0f, Time.deltaTime * 3.0f);
        }

        // Animator layer 1 is forced to zero weight every frame.
        Globals.player.playerAnimation.GetAnimator().SetLayerWeight(1, 0f);

        // With pickUpFrac 0 the target is on the orb; with 1 it is 2 units above the player.
        // Values in between blend the two.
        camTarget.position = Vector3.Lerp(_trailerOrbContainer.orbAttachPos.position, Globals.player.transform.position + Vector3.up * 2f, pickUpFrac);

        

    }

    float pickUpFrac = 0f; 
}
