/*
 * Adds a bullet-switch reveal after a generic unlock. Update polls unlockAbility, and once that
 * reports its unlockAbility state, plays the bullet-field particles and moves to unlocked. In that
 * state each of the three trigger spheres (left, right, up) arms its group when the player's
 * collider enters while carrying an orb, and 0.2 s later every switch in the group is revealed
 * once. The first time the player carries an orb in that state, the camera zooms to -0.45 over 2.5
 * s through this component's own modifier on camPivot.
 */
using Gameplay;
using UnityEngine;

public class UnlockAbility_BulletExternal : MonoBehaviour
{
    public UnlockAbility_Generic unlockAbility;

    public ParticleSystem[] vfxParticles_bulletFields;
    public BulletSwitch[] bulletSwitchesLeft;
    public BulletSwitch[] bulletSwitchesRight;
    public BulletSwitch[] bulletSwitchesUp;
    
    public CameraBlendBoxTranslateFromPivot camPivot;

    public CollisionEvents enterThisSphereToRevealSwitches_left;
    public CollisionEvents enterThisSphereToRevealSwitches_right;
    public CollisionEvents enterThisSphereToRevealSwitches_up;

    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    /// <summary>
    /// Set by the sphere handlers and never cleared; each one starts its group's 0.2 s timer in
    /// Update.
    /// </summary>
    bool bulletRevealActive_left = false;
    bool bulletRevealActive_right = false;
    bool bulletRevealActive_up = false;

    float bulletRevealTimer_left = 0;
    float bulletRevealTimer_right = 0;
    float bulletRevealTimer_up = 0;

    enum MyState{
        idle,
        unlocked,
        finished
    }
    MyState myState;
    /// <summary>
    /// startCameraZoomIn starts the one-time zoom, and cameraFinished stops it once camZoomInTimer
    /// reaches 2.5 s.
    /// </summary>
    bool startCameraZoomIn = false;
    bool cameraFinished = false;
    float camZoomInTimer = 0;

    /// <summary>
    /// Guards each group so its switches are revealed only once.
    /// </summary>
    bool switchesRevealedFinished_left = false;
    bool switchesRevealedFinished_right = false;
    bool switchesRevealedFinished_up = false;
    
    void Start()
    {
        myState = MyState.idle;
        // Despite their names, the handlers are subscribed to trigger-enter events; they act only
        // once the state is unlocked.
        enterThisSphereToRevealSwitches_left.OnTriggerEnterEvent += EnterThisSphereToRevealSwitches_OnTriggerExitEvent_left;
        enterThisSphereToRevealSwitches_right.OnTriggerEnterEvent += EnterThisSphereToRevealSwitches_OnTriggerExitEvent_right;
        enterThisSphereToRevealSwitches_up.OnTriggerEnterEvent += EnterThisSphereToRevealSwitches_OnTriggerExitEvent_up;

        // Registered with camPivot so Update can set its externalZoom.
        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot.AddExternalModifier(externalCameraBlendBoxModifier);
    }

    /// <summary>
    /// Arms the left group only in the unlocked state, for the player's collider, with an orb
    /// carried; entries before the unlock are ignored and not remembered.
    /// </summary>
    void EnterThisSphereToRevealSwitches_OnTriggerExitEvent_left(Collider coll)
    {
        if(myState == MyState.unlocked)
        {
            if(Globals.player.collider == coll)
            {
                if(Globals.player.GetCarriedOrb() != null)
                {
                    if(bulletRevealActive_left == false)
                    {
                        bulletRevealActive_left = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same checks as the left handler, for the right group.
    /// </summary>
    void EnterThisSphereToRevealSwitches_OnTriggerExitEvent_right(Collider coll)
    {
        if(myState == MyState.unlocked)
        {
            if(Globals.player.collider == coll)
            {
                if(Globals.player.GetCarriedOrb() != null)
                {
                    if(bulletRevealActive_right == false)
                    {
                        bulletRevealActive_right = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same checks as the left handler, for the upper group.
    /// </summary>
    void EnterThisSphereToRevealSwitches_OnTriggerExitEvent_up(Collider coll)
    {
        if(myState == MyState.unlocked)
        {
            if(Globals.player.collider == coll)
            {
                if(Globals.player.GetCarriedOrb() != null)
                {
                    if(bulletRevealActive_up == false)
                    {
                        bulletRevealActive_up = true;
                    }
                }
            }
        }
    }

    void Update()
    {
        // For example, at 1.25 s val is 0.5 and the zoom is -0.225; afterwards the zoom stays at
        // -0.45, since nothing here resets it.
        if(startCameraZoomIn && !cameraFinished){
            camZoomInTimer += Time.deltaTime;
            float val = Mathf.InverseLerp(0.0f, 2.5f, camZoomInTimer);
            externalCameraBlendBoxModifier.externalZoom = - 0.45f * val;
            if(val >= 1){
                cameraFinished = true;
            }
        }

        switch(myState)
        {
            case MyState.idle:
                // Polled each frame, so the switch to unlocked happens on the first frame the
                // generic unlock reports that state.
                if(unlockAbility.GetState() == UnlockAbility_Generic.MyState.unlockAbility)
                {
                    myState = MyState.unlocked;
                    for(int i = 0; i < vfxParticles_bulletFields.Length; i++){
                        vfxParticles_bulletFields[i].Play();
                    }
                }
                break;
            case MyState.unlocked:

                // The zoom begins on the first frame an orb is carried in this state, whether or
                // not any sphere has been entered.
                if(startCameraZoomIn == false){
                    if(Globals.player.GetCarriedOrb() != null){
                        startCameraZoomIn = true;
                    }
                }

                if(switchesRevealedFinished_left == false && bulletRevealActive_left)
                {
                    bulletRevealTimer_left += Time.deltaTime;
                    // The reveal needs strictly more than 0.2 s of time accumulated since this
                    // group was armed.
                    if(bulletRevealTimer_left > 0.2f)
                    {
                        for(int i = 0; i < bulletSwitchesLeft.Length; i++)
                        {
                            bulletSwitchesLeft[i].Reveal(false);
                        }
                        switchesRevealedFinished_left = true;
                    }
                }

                // Same delayed one-time reveal for the right group.
                if(switchesRevealedFinished_right == false && bulletRevealActive_right)
                {
                    bulletRevealTimer_right += Time.deltaTime;
                    if(bulletRevealTimer_right > 0.2f)
                    {
                        for(int i = 0; i < bulletSwitchesRight.Length; i++)
                        {
                            bulletSwitchesRight[i].Reveal(false);
                        }
                        switchesRevealedFinished_right = true;
                    }
                }

                // Same delayed one-time reveal for the upper group.
                if(switchesRevealedFinished_up == false && bulletRevealActive_up)
                {
                    bulletRevealTimer_up += Time.deltaTime;
                    if(bulletRevealTimer_up > 0.2f)
                    {
                        for(int i = 0; i < bulletSwitchesUp.Length; i++)
                        {
                            bulletSwitchesUp[i].Reveal(false);
                        }
                        switchesRevealedFinished_up = true;
                    }
                }
                break;
        }
    }
}
