/*
 * Drives an amber shell that holds a key. The key is hidden on the first frame after
 * AddKeyToAmber. The amber pulses after ActivatePulsing, and once ReadyToCharge and StartCharge
 * have been called it charges, shaking and brightening, until the charge fraction is full. At that
 * point it fires the next KeyAmberExplosion in round-robin order, releases the key at the fake
 * key's position, optionally triggers a save point and deactivates itself. Start clones the amber,
 * fake key, explosion and volume light materials so per-amber changes leave shared assets alone.
 * KeyAmberGfx reads GetChargeFrac every frame for its own tint and spin.
 */
using Welbelor;
using Welbelor.Save;
using UnityEngine;
using System.Collections.Generic;
using System;

public class KeyAmber : MonoBehaviour
{
    public List<KeyAmberExplosion> explosions;
    public AmberDoodads doodadScript;
    public bool startsInKeyHive;
    public KeyAmberGfx gfx;
    public Renderer amberRenderer;
    public Light pointLight;
    public Transform volumeLightTransform;
    public AnimationCurve chargeScaleCurve;
    public GameObject fakeKeyInAmber;
    public AnimationCurve lightexpandCurve;
    public AudioSourceController soundCharge, soundShatter;
    public LookAt lookAt;

    private float chargeSpeedScale = 1;
    /// <summary>
    /// Cached shader property id, used to tint the shared explosion piece material.
    /// </summary>
    private static readonly int baseColorID = Shader.PropertyToID("_BaseColor");
    private Material amberMaterialInstance;
    private Material explosionMaterialInstance;
    /// <summary>
    /// The amber's _Color2 as it was at Start; pulsing and the post-explosion fade are offsets from
    /// this value.
    /// </summary>
    private Color amberStartColor2;
    private Material fakeKeyMaterialInstance;
    private float pointLightStartIntensity;
    private float pointLightStartRange;
    private Vector3 volumeLightStartLocalScale;
    private Material volumeLightMaterialInstance;
    private Color volumeLightStartColor;
    [HideInInspector]
    public bool fastExplode = false;
    public AmberWobble amberWobble;

    public bool saveGame;
    public LoadGameStateSystem.GameStates saveGameState;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);

        // Captured before Update animates the light, so the explosion branch can restore the
        // intensity; range and scale are only kept for the getters below.
        pointLightStartIntensity = pointLight.intensity;
        pointLightStartRange = pointLight.range;
        volumeLightStartLocalScale = volumeLightTransform.localScale;
    }

    private void OnDestroy()
    {
        if (amberMaterialInstance)
            Destroy(amberMaterialInstance);

        if (fakeKeyMaterialInstance)
            Destroy(fakeKeyMaterialInstance);

        if (volumeLightMaterialInstance)
            Destroy(volumeLightMaterialInstance);

        if (explosionMaterialInstance)
            Destroy(explosionMaterialInstance);
    }

    private void OnEnable()
    {
        if (lookAt)
            lookAt.isActive = true;
    }

    private void OnDisable()
    {
        if (lookAt)
            lookAt.isActive = false;
    }

    void Start()
    {
        // Cloned so color changes affect only this amber; OnDestroy destroys each clone.
        amberMaterialInstance = new Material(amberRenderer.sharedMaterial);
        amberRenderer.sharedMaterial = amberMaterialInstance;
        amberStartColor2 = amberMaterialInstance.GetColor("_Color2");
        var fakeKeyRends = fakeKeyInAmber.GetComponentsInChildren<Renderer>();
        fakeKeyMaterialInstance = new Material(fakeKeyRends[0].sharedMaterial);
        // Queue 3002 sorts the fake key after objects on Unity's default Transparent queue (3000).
        fakeKeyMaterialInstance.renderQueue = 3002;

        // All explosion pieces share one material tinted with the gfx charge color; without a
        // skinned mesh under the wobble, pieces keep their own materials (checked in the loop
        // below).
        SkinnedMeshRenderer skin = amberWobble.GetComponentInChildren<SkinnedMeshRenderer>(true);
        if (skin)
        {
            explosionMaterialInstance = new Material(skin.sharedMaterial);

            explosionMaterialInstance.SetColor(baseColorID, gfx.chargeColor);

        }

        MeshRenderer[][] explosionMeshRenderers = new MeshRenderer[explosions.Count][];

        // Expand amber renderers list
        int ambersCount = doodadScript.ambers.Length;
        // New entries are written after the existing ones, e.g. 5 existing ambers plus two
        // explosions of 10 pieces each resize the array to 25 and fill indices 5 to 24.
        int counterId = ambersCount;
        if (doodadScript && explosions != null)
        {
            for (int i = 0; i < explosions.Count; i++)
            {
                explosionMeshRenderers[i] = explosions[i].GetComponentsInChildren<MeshRenderer>(true);
                ambersCount += explosionMeshRenderers[i].Length;
            }
            Array.Resize(ref doodadScript.ambers, ambersCount);

            // Add renderers from explosions to the amber doodads
            for (int i = 0; i < explosions.Count; i++)
            {
                foreach (var rend in explosionMeshRenderers[i])
                {
                    if (explosionMaterialInstance)
                        rend.sharedMaterial = explosionMaterialInstance;

                    doodadScript.ambers[counterId++] = rend;
                }
            }
        }

        // add fake key mat
        for (int i = 0; i < fakeKeyRends.Length; i++)
            fakeKeyRends[i].sharedMaterial = fakeKeyMaterialInstance;


        // The fake key starts black at 20% alpha; pulsing later fades it toward opaque.
        var fakeKeyCol = Color.black;
        fakeKeyCol.a = 0.2f;
        fakeKeyMaterialInstance.color = fakeKeyCol;

        // Moved out of this hierarchy so they stay active when gameObject.SetActive(false) runs at
        // the explosion, just before the shatter sound is played.
        soundCharge.transform.parent = transform.parent;
        soundShatter.transform.parent = transform.parent;

        var r = volumeLightTransform.GetComponentNoAlloc<Renderer>();
        volumeLightMaterialInstance = new Material(r.sharedMaterial);
        r.sharedMaterial = volumeLightMaterialInstance;
        volumeLightStartColor = volumeLightMaterialInstance.color;

    }

    /// <summary>
    /// Returns the scale captured in Awake, before anything changes it.
    /// </summary>
    public Vector3 GetVolumeLightStartScale()
    {
        return volumeLightStartLocalScale;
    }

    public float GetPointLightStartRange()
    {
        return pointLightStartRange;
    }

    /// <summary>
    /// Only stores the key; the next Update hides it.
    /// </summary>
    public void AddKeyToAmber(Key key)
    {
        this.key = key;
    }

    Vector3 hoverPos;
    bool isReadyToCharge;
    float hoverTimer;

    /// <summary>
    /// Anchors the hover at the current position. Update runs the charge logic only while
    /// isReadyToCharge is set, so StartCharge has no visible effect until this has been called.
    /// </summary>
    public void ReadyToCharge()
    {
        hoverPos = transform.position;
        isReadyToCharge = true;
        hoverTimer = 0;
    }

    /// <summary>
    /// The speed scale only affects chargeTimer, which sets the shake phase; chargeFrac keeps its
    /// current value and rises at a fixed rate.
    /// </summary>
    public void StartCharge(float speedScale)
    {
        chargeSpeedScale = speedScale;
        isCharging = true;
        chargeTimer = 0;
        Audio.Play(soundCharge, this);
    }

    /// <summary>
    /// isReadyToCharge stays set, so the amber keeps hovering while the charge drains.
    /// </summary>
    public void CancelCharge()
    {
        isCharging = false;
        Audio.Stop(soundCharge, this);
    }

    /// <summary>
    /// explosionIndex already points at the explosion to be reused next. With three explosions,
    /// after the third shatter the index has wrapped to 0 and the counter is 3, so catching the key
    /// clears the oldest debris.
    /// </summary>
    public void KeyCaught()
    {
        if (totalExplosionCounter >= 3)
        {
            explosions[explosionIndex].RemoveExplosion();
        }
    }

    public float GetChargeFrac()
    {
        return chargeFrac;
    }

    public void ActivatePulsing()
    {
        pulseIsActive = true;
        gfx.AllowAmberToRotate();
        Audio.Play(amberWobble.audAmberWobble, amberWobble);
    }

    public bool IsExploding()
    {
        return exploded;
    }

    private bool firstUpdate = true;
    private Key key;
    private bool isCharging;
    private float chargeTimer;
    private bool exploded;
    private float explodeTimer;
    private float pulseTimer;
    private bool pulseIsActive;
    private int explosionIndex;
    private int totalExplosionCounter;
    private float chargeLightRotFrac;
    private float chargeFrac;

    private void Update()
    {
        // Keeps the volume light 0.001 units toward world -Z of the amber every frame, following
        // the hover and shake.
        Vector3 p = -Vector3.forward * 0.001f;
        volumeLightTransform.transform.position = transform.position + p;

        if (lookAt && key != null && key.keyHiveWithAmber != null)
        {
            if (key.keyHiveWithAmber.IsOpenOrOpening())
                lookAt.isActive = true; // Activate the key hive look at, so the amber behind the key hive can't divert the camera
            else
                lookAt.isActive = false;
        }

        // Runs once, on the first frame a key is set; the key stays hidden until the explosion
        // re-enables it.
        if (firstUpdate && key != null)
        {
            firstUpdate = false;
            key.gameObject.SetActive(false);
        }


        if (exploded)
        {
            explodeTimer += Time.deltaTime;
            // exploded clears once explodeTimer reaches one second.
            float fr = Mathf.InverseLerp(0, 1, explodeTimer);
            if (fr >= 1)
            {
                exploded = false;
            }
        }

        if (pulseIsActive)
        {
            pulseTimer += Time.deltaTime;

            // fade fake key
            var fakeKeyCol = Color.black;
            // Alpha rises from 0.2 to 1 over 2.5 seconds of pulsing, since pulseTimer * 0.4
            // reaches 1 at 2.5.
            fakeKeyCol.a = Mathf.Lerp(0.2f, 1, pulseTimer * 0.4f);
            fakeKeyMaterialInstance.color = fakeKeyCol;

            // pulse amber color
            if (!exploded)
            {
                // Oscillates by ±0.2 white around the start color with a period of about 3.14 s.
                // As charge nears 1 it is pulled to the +0.2 peak, so a full charge holds the
                // brightest tint.
                Color newC = amberStartColor2 + 0.2f * Color.white * Mathf.Sin(pulseTimer * 2);
                newC = Color.Lerp(newC, amberStartColor2 + Color.white * 0.2f, GetChargeFrac());
                if (amberMaterialInstance)
                    amberMaterialInstance.SetColor("_Color2", newC);
            }
            else
            {
                // Fades from the +0.2 tint back to the start color over the first third of a
                // second of explodeTimer; Lerp clamps after that.
                Color newC = Color.Lerp(amberStartColor2, amberStartColor2 + Color.white * 0.2f, 1f - (explodeTimer * 3));
                if (amberMaterialInstance)
                    amberMaterialInstance.SetColor("_Color2", newC);
            }
        }

        if (isReadyToCharge)
        {
            if (isCharging)
            {
                chargeTimer += Time.deltaTime * chargeSpeedScale;

                Vector3 d = Globals.player.transform.position - transform.position;
                d.y = 0;
                // 12.25 is 3.5 squared, so when the player is more than 3.5 units away
                // horizontally, one extra second per second is added to the shake phase.
                if (d.sqrMagnitude > 12.25f) chargeTimer += Time.deltaTime * 1f;
            }
            else
            {
                chargeTimer -= Time.deltaTime * 1f;
                if (chargeTimer <= 0)
                    chargeTimer = 0;
            }

            // fraction
            if (isCharging)
                chargeFrac = Mathf.MoveTowards(chargeFrac, 1f, Time.deltaTime * 0.5f);
            else
                chargeFrac = Mathf.MoveTowards(chargeFrac, 0, Time.deltaTime * 1f);

            // Expand light
            pointLight.intensity = Mathf.Lerp(pointLightStartIntensity, pointLightStartIntensity + 20, lightexpandCurve.Evaluate(chargeFrac));

            // chargeFrac above rises at 0.5 per second (2 s from empty to full) and drains at 1
            // per second. The light wobble amount ratchets up to the highest chargeFrac reached
            // while charging, then eases off at 0.5 per second after a cancel.
            if (isCharging)
                chargeLightRotFrac = Mathf.Max(chargeLightRotFrac, chargeFrac);
            else
                chargeLightRotFrac = Mathf.MoveTowards(chargeLightRotFrac, 0f, Time.deltaTime * 0.5f);

            // The wobble reaches up to 30, 20 and 30 degrees on the three axes when
            // chargeLightRotFrac is 1.
            volumeLightTransform.localRotation = Quaternion.Euler(
                            Mathf.Sin(Time.time) * chargeLightRotFrac * 30,
                            Mathf.Sin(Time.time * 2.2f) * chargeLightRotFrac * 20,
                            Mathf.Cos(Time.time * 0.8f) * chargeLightRotFrac * 30);

            // ============================================
            // Hovering effect
            // ============================================

            // Amber shake and hover
            hoverTimer += Time.deltaTime;
            // Bob of 0.2 units, ramped in over the first 2 s after ReadyToCharge and faded out as
            // chargeFrac approaches 1.
            transform.position = hoverPos + Vector3.up * 0.2f * Mathf.Sin(hoverTimer) * Mathf.Min(hoverTimer * 0.5f, 1) * (1 - chargeFrac);

            float scale = chargeScaleCurve.Evaluate(chargeFrac);

            // High-frequency jitter of up to 0.04 units times the curve value, phased by
            // chargeTimer.
            transform.position += scale * 0.04f * (Vector3.right * Mathf.Sin(chargeTimer * 100 + 13f) + Vector3.up * Mathf.Sin(chargeTimer * 60 + 0.3f));

            // Up to 25% brighter at full wobble.
            volumeLightMaterialInstance.color = volumeLightStartColor * (1 + 0.25f * chargeLightRotFrac);

            // Full charge: restores the lights, fires the explosion, releases the key and resets
            // all charge and pulse state.
            if (chargeFrac >= 0.999f)
            {
                chargeLightRotFrac = 0;
                volumeLightTransform.localRotation = Quaternion.identity;
                volumeLightMaterialInstance.color = volumeLightStartColor;
                pointLight.intensity = pointLightStartIntensity;
                // we are done charging and exploding
                exploded = true;
                isReadyToCharge = false;

                // Round-robin: with 3 explosions the index runs 0, 1, 2, 0.
                explosions[explosionIndex].Explode(transform.position);
                explosionIndex++;
                if (explosionIndex >= explosions.Count)
                {
                    explosionIndex = 0;
                }
                totalExplosionCounter++;

                exploded = true;

                //enable key
                key.transform.position = fakeKeyInAmber.transform.position;
                // Looking at a point one unit toward -Z turns the key's forward axis to world -Z.
                key.transform.LookAt(key.transform.position - Vector3.forward);
                key.gameObject.SetActive(true);

                key.AmberExploded(fastExplode);
                key.LeaveHive();

                chargeTimer = 0;
                pulseTimer = 0;
                isReadyToCharge = false;
                isCharging = false;
                pulseIsActive = false;

                Color fakeKeyCol = Color.black;
                fakeKeyCol.a = 0.2f;
                fakeKeyMaterialInstance.color = fakeKeyCol;

                // The save point fires only when saveGame is set on this amber.
                if (saveGame)
                    SaveSystem.Instance.TriggerSavePoint(saveGameState, false);

                // Deactivation stops this Update; the sounds still play because Start moved them
                // out of this hierarchy.
                gameObject.SetActive(false);
                Audio.Stop(soundCharge, this);
                Audio.Play(soundShatter, this);
            }

        }
        else
            chargeFrac = 0;
    }
}
