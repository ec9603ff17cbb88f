/*
 * Grows a shield when the player enters a trigger from below and shrinks it again a few seconds
 * after the player leaves. Once every bullet switch has fired, the shield shrinks away. It can
 * also turn by a fixed angle on each switch hit or each bullet the player fires while inside the
 * trigger. All timing runs through a shared stateTimer in Update.
 */
using UnityEngine;


using Gameplay.OrbAndAbilities;
using Gameplay;


public class SunLiftShield : MonoBehaviour
{
    
    public CollisionEvents trigger;
    public Transform shieldTransform;
    /// <summary>
    /// Only x and y are animated; z keeps its authored value, so the hidden shield is flattened
    /// rather than removed.
    /// </summary>
    Vector3 startScale;
    MyState myState;

    public BulletSwitch[] bulletSwitches;
    public bool rotateShieldWhenSwitchIsHit;
    public float rotationAmount = 90;
    public bool rotateWhenBulletFired;
    float startRotY;

    /// <summary>
    /// Compared with bulletSwitches.Length. Each activation counts, including repeats of one
    /// switch, and the count resets when the player drops out while the shield is fully visible.
    /// </summary>
    int switchesHitCounter = 0;
    bool rotationActive;
    /// <summary>
    /// Each increment moves the target angle on by rotationAmount, and Update turns from the
    /// previous step to the new one.
    /// </summary>
    int rotationCounter;
    float rotationTimer;

    private void Start()
    {
        startScale = shieldTransform.localScale;

        Vector3 scale = startScale;
        scale.y = 0;
        scale.x = 0;
        shieldTransform.localScale = scale;

        myState = MyState.invisible;

        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
        trigger.OnTriggerExitEvent += Trigger_OnTriggerExitEvent;

        startRotY = shieldTransform.localRotation.eulerAngles.y;

        for (int i = 0; i < bulletSwitches.Length; i++) {
            bulletSwitches[i].switchActivated += SunLiftShield_switchActivated;
        }
    }

    private void OnDestroy() {
        if(trigger != null) {
            trigger.OnTriggerEnterEvent -= Trigger_OnTriggerEnterEvent;
            trigger.OnTriggerExitEvent -= Trigger_OnTriggerExitEvent;
        }
    }

    /// <summary>
    /// Completion goes to playedWon whatever the current state. From there, neither trigger handler
    /// changes the state again.
    /// </summary>
    private void SunLiftShield_switchActivated() {

        if(rotateShieldWhenSwitchIsHit) {
            rotationActive = true;
            rotationCounter++;
            rotationTimer = 0;
        }

        switchesHitCounter++;

        if (switchesHitCounter == bulletSwitches.Length) {
            myState = MyState.playedWon;
            // When every switch has been hit, the shield retracts and stays hidden.
            stateTimer = 0;
        }
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll) {
        if (coll == Globals.player.collider) {
     
            // The shield only appears for a player whose position is below the shield object's
            // origin.
            if (myState == MyState.invisible && Globals.player.transform.position.y < transform.position.y) {
                myState = MyState.makeVisible;
                stateTimer = 0;
            }

            // The bullet handler is subscribed only while the player is inside the trigger and
            // removed on exit.
            if(rotateWhenBulletFired) {
                Globals.bulletAbility.bulletFired += BulletAbility_bulletFired;
            }
        }
    }

    private void Trigger_OnTriggerExitEvent(Collider coll) {
        if (coll == Globals.player.collider) {
            // Only a fully visible shield reacts to the exit. An exit during makeVisible leaves
            // the grow animation running.
            if (myState == MyState.visible) {
                switchesHitCounter = 0;
                myState = MyState.playerFellDown;
                stateTimer = 0;
            }

            if (rotateWhenBulletFired) {
                Globals.bulletAbility.bulletFired -= BulletAbility_bulletFired;
            }
        }
    }

    private void BulletAbility_bulletFired() {
        rotationCounter++;
        rotationActive = true;
        rotationTimer = 0;
    }

    float stateTimer;
    float visibleFrac;
    void Update()
    {
        stateTimer += Time.deltaTime; 

        if(rotationActive) {
            rotationTimer += Time.deltaTime;

            // Each turn takes 0.3 s with smoothing. With rotationCounter 2, rotationAmount 90 and
            // a fraction of 0.5, the angle is startRotY + 90 + 45.
            float angleFrac = Mathf.InverseLerp(0, 0.3f, rotationTimer);
            angleFrac = Mathf.SmoothStep(0, 1, angleFrac);
            shieldTransform.localRotation = Quaternion.Euler(0, startRotY + (rotationCounter - 1) * rotationAmount + angleFrac * rotationAmount, 0);

            if (angleFrac >= 1) {
                rotationActive = false;
            }
        }

        switch (myState) {

            case MyState.makeVisible:

                // The shield waits 0.4 s after entry, then grows at 3.5 per second and reaches
                // full size in about 0.29 s.
                if(stateTimer > 0.4f) {
                    visibleFrac = Mathf.MoveTowards(visibleFrac, 1, Time.deltaTime * 3.5f);

                    Vector3 scale = startScale;
                    scale.x *= visibleFrac;
                    scale.y *= visibleFrac;
                    shieldTransform.localScale = scale;

                    if (visibleFrac >= 1) {
                        myState = MyState.visible;
                        stateTimer = 0;
                    }
                }             

            break;

            case MyState.playedWon:
                visibleFrac = Mathf.MoveTowards(visibleFrac, 0, Time.deltaTime * 4.5f);

                Vector3 targetScale = startScale;
                targetScale.x *= visibleFrac;
                targetScale.y *= visibleFrac;
                shieldTransform.localScale = targetScale;
            break;

            case MyState.playerFellDown:
                   
                // The shield stays up for 2.5 s after the player leaves, then shrinks in about
                // 0.22 s. At 4 s it returns to invisible so it can appear again.
                if(stateTimer > 2.5f) {
                    visibleFrac = Mathf.MoveTowards(visibleFrac, 0, Time.deltaTime * 4.5f);

                    Vector3 targetScale2 = startScale;
                    targetScale2.x *= visibleFrac;
                    targetScale2.y *= visibleFrac;
                    shieldTransform.localScale = targetScale2;
                }

                if(stateTimer > 4) {
                    myState = MyState.invisible;
                    stateTimer = 0;
                }
                
                break;
        }

    }


    enum MyState {
        invisible,
        makeVisible,
        visible,
        playedWon,
        playerFellDown,
    }
}
