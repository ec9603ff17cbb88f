/*
 * Controls one transversium blob left by the boss: it spawns at a point, fades in its field,
 * catches the player standing in it, and shrinks away. SpawnBlob places and activates it. Update
 * fades it in, times out non-pattern blobs after surviveTime, and pins pattern blobs to their
 * moving parent. ShrinkBlob, or a nearby BombExploded on a non-pattern blob, starts the fade-out.
 * Field visibility is driven through fadeIn and fadeOut in the range -1..1. Particle emission
 * pauses for a frame whenever an emitter jumps more than 0.5 units.
 */
using UnityEngine;

[DefaultExecutionOrder(10)]
public class BossTransversiumTrailBlob : MonoBehaviour
{
    public BossTransversium bossTransversium;
    public TransversiumBlobField transversiumBlobField;
    public float surviveTime = 3f;
    public float trailBlobDelay = 0.2f;

    public ParticleSystem transParticleSystem;
    public ParticleSystem shadowTrail;

    /// <summary>
    /// Start records the scene height and drops the blob one unit; SpawnBlob puts it back at that
    /// height.
    /// </summary>
    float startYPos;
    float surviveTimeToUse;

    bool isActive;
    bool isPattern;
    Vector3 localPatternPos;
    Transform patternParent;

    float shrinkSpeedScale = 1f;

    bool _movedShadowTrail;
    bool _restoreParticleEmission;
    Vector3 _prevShadowTrailPos;
    Vector3 _prevTransPos;

    float activeTimer;
    bool shrinkActive;
    bool caughtPlayer;

    void Start()
    {
        var pos = transform.position;
        startYPos = pos.y;
        pos += Vector3.down;
        transform.position = pos;

        // These handlers are subscribed here and removed in OnDestroy, so the boss never calls a
        // destroyed blob.
        bossTransversium.onPatternRollStart += OnPatternRollStart;
        bossTransversium.onPatternRollStop += OnPatternRollStop;

        _prevShadowTrailPos = shadowTrail.transform.position;
        _prevTransPos = transParticleSystem.transform.position;
    }

    void OnDestroy()
    {
        bossTransversium.onPatternRollStart -= OnPatternRollStart;
        bossTransversium.onPatternRollStop -= OnPatternRollStop;
    }

    public void BombExploded(Vector3 explodePos)
    {
        Vector3 toBlob = transform.position - explodePos;
        toBlob.y = 0f;
        // Only horizontal distance counts, because y is zeroed, and it is compared squared; with
        // explodeDistance 4, anything under 16 hits. A pattern blob is not shrunk; its timer
        // restarts, which replays its fade-in from 0.5 s.
        if (toBlob.sqrMagnitude < bossTransversium.explodeDistance * bossTransversium.explodeDistance)
        {
            if(!isPattern)
                ShrinkBlob();
            else
            {
                activeTimer = 0f;

            }
        }
    }

    void OnPatternRollStart()
    {
        transversiumBlobField.extendSpikes = false;
    }

    void OnPatternRollStop()
    {
        transversiumBlobField.extendSpikes = true;
    }

    Vector3 dirToArenaCenter;
    public void SpawnBlob(Vector3 pos, float size, bool isPattern, Transform patternParent)
    {
        var toBoss = bossTransversium.transform.forward;
        // This is the XZ angle of the boss's forward, negated for startRotationY, which is in
        // radians. For example, forward (0,0,1) gives -π/2.
        var angle = -Mathf.Atan2(toBoss.z, toBoss.x);

        this.isPattern = isPattern;

        var sParticleSystemMain = shadowTrail.main;
        sParticleSystemMain.startRotationY = angle;

        surviveTimeToUse = surviveTime;

        pos.y = startYPos;
        transform.position = pos;
        isActive = true;
        activeTimer = 0f;


        this.patternParent = patternParent;

        if (this.patternParent)
        {
            // The offset from the parent is stored so that Update can keep the blob at the same
            // spot as the parent moves.
            localPatternPos = patternParent.worldToLocalMatrix.MultiplyPoint(pos);
        }

        if (isPattern)
        {
            var pSystemMain = transParticleSystem.emission;
            pSystemMain.rateOverTime = 30f;
        }

        dirToArenaCenter = bossTransversium.arenaCenter.position - transform.position;
        dirToArenaCenter.y = 0f;
        if (dirToArenaCenter.sqrMagnitude > 1f)
            dirToArenaCenter.Normalize();

        // This converts the radians to degrees and subtracts 90; for example, -π/2 becomes -180.
        float cloudSpikeRotation = angle * Mathf.Rad2Deg - 90f;
        transversiumBlobField.Spawn(isPattern, cloudSpikeRotation);


        shadowTrail.Play();
        transParticleSystem.Play();
    }

    public void SetPatternParent(Transform patternParent)
    {
        this.patternParent = patternParent;
        localPatternPos = patternParent.worldToLocalMatrix.MultiplyPoint(transform.position);
        transform.position = patternParent.localToWorldMatrix.MultiplyPoint(localPatternPos);
    }

    void Update()
    {
        // A catch needs all of the following: the blob is active and not shrinking, the player is
        // inside, the field is past the midpoint of its fade-in and has not started fading out,
        // nobody is caught yet, and the boss is not already grabbing the player.
        if (isActive && !shrinkActive && playerInside
            && transversiumBlobField.fadeIn > 0f 
            && transversiumBlobField.fadeOut < 0f
            && !caughtPlayer 
            && !bossTransversium.IsPlayerGrabbed())
        {
            // A player who is carrying an orb and stomping is the only case that escapes the
            // catch.
            if (Globals.player.GetCarriedOrb()==null || !Globals.player.IsStomping())
            {
                CatchPlayer();
            }
        }

        if (isActive)
        {
            if (isPattern)
            {
                activeTimer += Time.deltaTime;

                var t = Mathf.InverseLerp(0.5f, 0.8f, activeTimer);
                // For pattern blobs, fadeIn climbs from -1 to 1 between 0.5 s and 0.8 s, crossing
                // the catch threshold of 0 at 0.65 s. These blobs never time out here.
                transversiumBlobField.fadeIn = -1f + 2f * t;

                Vector3 dirToArenaCenter = bossTransversium.arenaCenter.position - transform.position;
                dirToArenaCenter.y = 0f;
                dirToArenaCenter.Normalize();

                // The shadow trail faces the arena center, turned a further 90 degrees.
                var angle = -Mathf.Atan2(dirToArenaCenter.z, dirToArenaCenter.x);

                var sParticleSystemMain = shadowTrail.main;
                sParticleSystemMain.startRotationY = angle + Mathf.PI * 0.5f;
            }
            else
            {
                activeTimer += Time.deltaTime;

                var t2 = Mathf.InverseLerp(0f, 0.33f, activeTimer - trailBlobDelay);
                // After trailBlobDelay (0.2 s by default), fadeIn climbs over 0.33 s, so a catch
                // becomes possible at about 0.2 + 0.165 = 0.365 s.
                transversiumBlobField.fadeIn = -1f + 2 * t2;

                if (activeTimer > surviveTimeToUse && !caughtPlayer && bossTransversium.GetBlobThatGrabbedPlayer() != this)
                    ShrinkBlob();
            }
        }
        else if (shrinkActive)
        {
            // activeTimer starts at -delay, so the fade waits delay / speedScale seconds. fadeOut
            // then rises from -1 to 1 over 0.33 / speedScale seconds.
            activeTimer += Time.deltaTime * shrinkSpeedScale;
            var t = 1 - Mathf.InverseLerp(0f, 0.33f, activeTimer);
            transversiumBlobField.fadeOut = -1f + 2 * (1 - t);
            
            if (t <= 0f)
                shrinkActive = false;
        }

        if(isPattern)
            transform.position = patternParent.localToWorldMatrix.MultiplyPoint(localPatternPos);

        HandleParticleEmission();
    }

	private void LateUpdate()
	{
        if (_movedShadowTrail)
		{
            var sParticleSystemEmission = shadowTrail.emission;
            sParticleSystemEmission.enabled = true;
            var pParticleSystemEmission = transParticleSystem.emission;
            pParticleSystemEmission.enabled = true;
            _movedShadowTrail = false;
        }
	}

	public void BossGrabbedPlayer()
    {
        // Clearing caughtPlayer lets the survive-time check shrink this blob again once the boss
        // no longer reports it as the grabbing blob.
        caughtPlayer = false;
        transParticleSystem.Stop();
    }

    public void ShrinkBlob(float delay = 0f, float speedScale = 1f)
    {
        // Calls on a blob that is already shrinking or inactive are ignored, so repeated calls
        // never restart the fade.
        if (!shrinkActive && isActive)
        {
            transParticleSystem.Stop();
            shrinkActive = true;
            isActive = false;
            activeTimer = -delay;
            shrinkSpeedScale = speedScale;
        }
    }

    public void BossHasReset()
    {
        shadowTrail.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
    }

    void CatchPlayer()
    {
        // An invincible player is not caught, and caughtPlayer stays false, so the catch is
        // retried every frame while the conditions hold.
        if (Globals.instance.isPlayerInvincible)
            return;

        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        
        PlayerInput.inputFrozen = true;
        caughtPlayer = true;
        bossTransversium.PlayerCaughtInBlob(this);

        // if the player had already caught the bomb, then the orb will not be parented to the player anymore
        if (Globals.player.GetCarriedOrb() == bossTransversium.bombBeetle.orb)
        {
            bossTransversium.bombBeetle.PlayerCaughtInBlob();
        }
    }

    bool playerInside;

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
            playerInside = true;
    }

    void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
            playerInside = false;
    }

	void HandleParticleEmission()
	{
        if (_restoreParticleEmission)
		{
            var sParticleSystemEmission = shadowTrail.emission;
            sParticleSystemEmission.enabled = true;
            var pParticleSystemEmission = transParticleSystem.emission;
            pParticleSystemEmission.enabled = true;

            _restoreParticleEmission = false;
        }

        var shadowTrailPos = shadowTrail.transform.position;
        var transPos = transParticleSystem.transform.position;

        // A jump of more than 0.5 units in one frame turns emission off for that frame, and the
        // next Update turns it back on above. Previous positions are refreshed every frame.
        if (Vector3.Distance(shadowTrailPos, _prevShadowTrailPos) > 0.5f || Vector3.Distance(transPos, _prevTransPos) > 0.5f)
		{
            var sParticleSystemEmission = shadowTrail.emission;
            sParticleSystemEmission.enabled = false;
            var pParticleSystemEmission = transParticleSystem.emission;
            pParticleSystemEmission.enabled = false;

            _restoreParticleEmission = true;
		}

        _prevShadowTrailPos = shadowTrailPos;
        _prevTransPos = transPos;
    }
}
