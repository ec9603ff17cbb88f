/*
 * Grows a bridge of blocks when the bullet switch fires. The blocks start at zero scale and expand
 * one after another. The doors are disabled once the first block is full, and growth stops after
 * the last one. If the player then enters the close trigger while the previous area's orb
 * container is empty, the doors are re-enabled. The blocks then shrink in the same staggered
 * order, and all updates stop. Update gives closing priority over growing.
 */
using UnityEngine;

using Gameplay;


public class Trans_BulletBridge : MonoBehaviour
{
    public Gameplay.BulletSwitch bulletSwitch;

    private bool _bridgeActivated;

    public Transform[] blocks;

    private Vector3[] blocksStartScale;

    public Collider doorNorth;
    public Collider doorSouth;
    public AnimationCurve animationCurve;
    public AnimationCurve scaleCurve;

    public GuidReference ref_triggerInSunThatEnablesClosing;

    public CollisionEvents closeTrigger;

    public OrbContainer orbContainerInPreviousArea;

    bool _closeActive;

    private float _activatedTimer;

    private bool _activationFinished;

    private bool _scriptFinished;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        bulletSwitch.switchActivated += BulletSwitch_switchActivated;

        // The authored scales are the full-size targets, and each block starts at zero.
        blocksStartScale = new Vector3[blocks.Length];

        for (int i = 0; i < blocks.Length; ++i)
        {
            blocksStartScale[i] = blocks[i].localScale;
            blocks[i].localScale = new Vector3(0, 0, 0);
        }

        if (ref_triggerInSunThatEnablesClosing.gameObject)
        {
            ref_triggerInSunThatEnablesClosing.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += TriggerInSunWorldEnter;
        }
        
        if (closeTrigger)
        {
            closeTrigger.OnTriggerEnterEvent += CloseTrigger_OnTriggerEnterEvent;
        }
    }

    private void CloseTrigger_OnTriggerEnterEvent(Collider coll)
    {
        if (_closeActive)
        {
            return;
        }
        
        if (coll == Globals.player.collider)
        {
            // Closing happens only when the previous area's container holds no orb.
            if (orbContainerInPreviousArea.GetOrb() == null)
            {
                _closeActive = true;
                // Resetting the timer makes the closing stagger start from zero.
                _activatedTimer = 0;
                doorNorth.enabled = true;
                doorSouth.enabled = true;
            }            
        }
    }
    
    private void TriggerInSunWorldEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            if (Globals.player.GetCarriedOrb() != null)
            {
            }
        }
    }

    private void BulletSwitch_switchActivated()
    {
        _bridgeActivated = true;

    }

    private void UpdateActivated()
    {
        _activatedTimer += Time.deltaTime;

        for (int i = 0; i < blocks.Length; ++i)
        {
            // Block i grows while the timer goes from 0.15·i to 0.7 + 0.15·i. For example, block 2
            // grows from 0.3 s to 1.0 s.
            float f = Mathf.InverseLerp(0f + 0.15f * i, 0.7f + 0.15f * i, _activatedTimer);

            if (f > 0f)
            {
                blocks[i].localScale = blocksStartScale[i] * scaleCurve.Evaluate(f);
            }
            
            // The doors are disabled when the first block reaches full size, at 0.7 s.
            if (f >= 1f && i == 0)
            {
                doorNorth.enabled = false;
                doorSouth.enabled = false;
            }

            if (i == blocks.Length - 1 && f >= 1f)
            {
                _activationFinished = true;
            }
        }

        // Clearing this flag stops UpdateActivated; the blocks keep their full scale.
        if (_activationFinished)
        {
            _bridgeActivated = false;
        }
    }

    private void UpdateClose()
    {
        _activatedTimer += Time.deltaTime;
        
        for (int i = 0; i < blocks.Length; ++i)
        {
            float f = Mathf.InverseLerp(0f + 0.15f * i, 0.7f + 0.15f * i, _activatedTimer);

            // The same windows are reversed, so block 0 shrinks first.
            f = 1f - f;
            
            if (f > 0f)
            {
                blocks[i].localScale = blocksStartScale[i] * scaleCurve.Evaluate(f);
            }
            else
            {
                // Once its window has passed, a block is set to exactly zero.
                blocks[i].localScale = Vector3.zero;
            }

            if (i == blocks.Length - 1 && f <= 0f)
            {
                _scriptFinished = true;
            }
        }        
    }
    
    void Update()
    {
        // After the close finishes, no further updates happen.
        if (_scriptFinished)
            return;
        
        if (_closeActive)
        {
            UpdateClose();
            return;
        }
        
        if (_bridgeActivated)
        {
            UpdateActivated();
        }
    }
}
