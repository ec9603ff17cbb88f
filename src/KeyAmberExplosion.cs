/*
 * Owns one reusable shatter effect for a key amber. Start creates or adopts the explosion object,
 * caches its piece renderers, animation and particle system, and hides it. Explode places and
 * turns it at the amber, hides a random and a fixed set of pieces, replays animation, particles
 * and camera shake, and starts a two-second light and post-exposure flash run by Update.
 * LoadCompleted shows the same pieces already in their final pose, with no flash or particles.
 * RemoveExplosion sinks and shrinks every piece over one second before hiding the object again.
 * Start must run before the other methods, which use what it sets up.
 */
using Welbelor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class KeyAmberExplosion : MonoBehaviour
{
    public KeySpawnPoint keySpawnPoint;

    public Transform prefabPos;
    public Light explosionLight;
    /// <summary>
    /// Picks both the prefab and its Y offset, so explosionsPrefabsPosYOffsets needs an entry at
    /// the same index.
    /// </summary>
    public int animationIndex = 0;
    public int rotIndex = 0;
    public int[] disableSpecificPieces;
    public List<GameObject> explosionsPrefabs;
    public List<float> explosionsPrefabsPosYOffsets;
    public GameObject bakedExplosion;
    public CameraShake.CameraShakeSettingsImpulse cameraShake;

    public bool useRandomRot = true;
    /// <summary>
    /// Used only when greater than zero; otherwise the yaw is 60 * rotIndex degrees.
    /// </summary>
    public float specificAngle = -1;
    public bool disableRandomPieces = true;

    [Space]
    public bool overrideParticleCollision = true;
    public float timeMax = 8;
    public int collisionShapeCount = 64;
    public int maxParticles = 256;

    private Renderer[] allRenderers;
    private Vector3[] piecesStartFadePositions;
    private GameObject explosionInAir;
    private Animator animator;
    private Animation bakedAnimation;
    private ParticleSystem explosionParticles;
    private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    void Start()
    {
        // A baked explosion is used as is; otherwise the prefab at animationIndex is instantiated.
        if (bakedExplosion == null)
            explosionInAir = Instantiate(explosionsPrefabs[animationIndex]);
        else
            explosionInAir = bakedExplosion;

        explosionInAir.transform.parent = prefabPos.parent;
        explosionInAir.transform.localPosition = new Vector3(0, explosionsPrefabsPosYOffsets[animationIndex], 0);

        explosionInAir.transform.rotation = prefabPos.rotation;
        explosionInAir.transform.localScale = prefabPos.localScale;

        animator = explosionInAir.GetComponent<Animator>();

        // Keeps the Explode state when the object is deactivated and reactivated.
        if (animator)
            animator.keepAnimatorStateOnDisable = true;
        else
        {
            // Without an Animator, an Animation component is expected; autoplay is turned off so
            // it runs only from Explode.
            bakedAnimation = explosionInAir.GetComponent<Animation>();
            bakedAnimation.playAutomatically = false;
        }

        allRenderers = explosionInAir.GetComponentsInChildren<MeshRenderer>();

        // The last child is taken as the effects node holding the main particle system; its first
        // child gets the collision override.
        Transform effects = explosionInAir.transform.GetChild(explosionInAir.transform.childCount - 1);

        explosionParticles = effects.GetComponent<ParticleSystem>();

        OverrideAmberParticleCollision(effects);

        var main = explosionParticles.main;
        main.playOnAwake = false;

        // One start position per piece, filled by RemoveExplosion.
        piecesStartFadePositions = new Vector3[allRenderers.Length];

        explosionLight.enabled = false;
        explosionLight.intensity = 0;

        explosionInAir.gameObject.SetActive(false);
    }

    public void LoadCompleted(Vector3 targetAmberPos)
    {

        transform.position = targetAmberPos;
        Vector3 idealRot = new Vector3(0, 60 * rotIndex, 0);
        if (specificAngle > 0)
            idealRot = new Vector3(0, specificAngle, 0);

        transform.rotation = Quaternion.Euler(idealRot);

        for (int i = 0; i < allRenderers.Length; i++)
        {
            allRenderers[i].enabled = true;
        }
        if (disableRandomPieces)
        {
            // Steps by 3 or 4 (the integer upper bound is exclusive), starting at 0, so piece 0 is
            // always hidden along with roughly a quarter to a third of the rest.
            for (int i = 0; i < allRenderers.Length; i += Random.Range(3, 5))
            {
                allRenderers[i].enabled = false;
            }
        }
        if (disableSpecificPieces != null)
        {
            for (int i = 0; i < disableSpecificPieces.Length; i++)
            {
                // Each listed index must be within allRenderers.
                allRenderers[disableSpecificPieces[i]].enabled = false;
            }
        }


        explosionInAir.gameObject.SetActive(true);

        // Normalized time 1 jumps to the last frame, so loaded debris appears settled without
        // particles, light or shake.
        if (animator)
            animator.Play("Explode", 0, 1f);

    }

    /// <summary>
    /// Retunes collisions on the effects node's first child particle system.
    /// </summary>
    private void OverrideAmberParticleCollision(Transform effects)
    {
        if (!overrideParticleCollision || effects.childCount <= 0)
            return;

        var particle = effects.GetChild(0).GetComponent<ParticleSystem>();
        if (particle == null)
            return;

        var collision = particle.collision;

        // The radius scale is applied whenever this point is reached, even when a later check
        // returns.
        collision.radiusScale = 0.15f;

        // Plane collisions and baked explosions keep their remaining settings.
        if (collision.type == ParticleSystemCollisionType.Planes)
            return;

        if (bakedExplosion)
            return;

        var main = particle.main;
        main.maxParticles = maxParticles;
        main.startLifetimeMultiplier = timeMax;

        // Collides only with the Default layer and static colliders, capped at collisionShapeCount
        // shapes.
        collision.collidesWith = (1 << LayerMask.NameToLayer("Default"));
        collision.enableDynamicColliders = false;
        collision.maxCollisionShapes = collisionShapeCount;
    }

    public void Explode(Vector3 pos)
    {
        // Gives 0 to 6, i.e. 0 to 360 degrees in 60-degree steps.
        if (useRandomRot)
            rotIndex = Random.Range(0, 7);

        transform.position = pos;
        Vector3 idealRot = new Vector3(0, 60 * rotIndex, 0);
        if (specificAngle > 0)
            idealRot = new Vector3(0, specificAngle, 0);

        transform.rotation = Quaternion.Euler(idealRot);

        for (int i = 0; i < allRenderers.Length; i++)
        {
            allRenderers[i].enabled = true;
        }
        if (disableRandomPieces)
        {
            for (int i = 0; i < allRenderers.Length; i += Random.Range(3, 5))
            {
                allRenderers[i].enabled = false;
            }
        }
        if (disableSpecificPieces != null)
        {
            for (int i = 0; i < disableSpecificPieces.Length; i++)
            {
                allRenderers[disableSpecificPieces[i]].enabled = false;
            }
        }

        explosionInAir.gameObject.SetActive(true);
        if (bakedAnimation)
            bakedAnimation.Play();

        if (animator)
            animator.Play("Explode", 0, 0);

        // Passing true also plays the child particle systems.
        explosionParticles.Play(true);

        CameraShake.CameraShakeManager.Shake(cameraShake);

        // Starts the flash that Update fades out.
        explosionActive = true;
        explosionTimer = 0;
        explosionLight.enabled = true;
    }

    /// <summary>
    /// Records piece positions as fade start points and turns shadows off during the fade.
    /// </summary>
    public void RemoveExplosion()
    {
        removeActive = true;
        removeExplosionTimer = 0;

        for (int i = 0; i < allRenderers.Length; i++)
        {
            allRenderers[i].shadowCastingMode = ShadowCastingMode.Off;
            piecesStartFadePositions[i] = allRenderers[i].transform.position;
        }

    }

    private bool explosionActive;
    private float explosionTimer;
    private float removeExplosionTimer;
    private bool removeActive;

    void Update()
    {
        // Fetched lazily until the spawn point provides one; the flash writes postExposure to it.
        if (externalCameraBlendBoxModifier == null && keySpawnPoint)
            externalCameraBlendBoxModifier = keySpawnPoint.GetExternalCameraBlendBoxModifier();

        if (explosionActive)
        {
            explosionTimer += Time.deltaTime;
            // Over 2 s the light goes from 650 to 0 and exposure from 2 to 0; at 0.5 s totalFr is
            // 0.25, giving 487.5 and 1.5.
            float totalFr = Mathf.InverseLerp(0, 2f, explosionTimer);
            explosionLight.intensity = Mathf.Lerp(650, 0, totalFr);
            externalCameraBlendBoxModifier.postExposure = Mathf.Lerp(2, 0, totalFr);
            if (totalFr >= 1)
            {
                explosionLight.enabled = false;
                explosionActive = false;
            }
        }

        if (removeActive)
        {
            removeExplosionTimer += Time.deltaTime;
            float fr = Mathf.InverseLerp(0, 1f, removeExplosionTimer);
            for (int i = 0; i < allRenderers.Length; i++)
            {
                var s = piecesStartFadePositions[i];
                var t = s;
                // The target keeps x and z but drops to the bottom of the piece's bounds, so each
                // piece sinks while shrinking to zero over one second.
                t.y = allRenderers[i].bounds.min.y;
                allRenderers[i].transform.position = Vector3.Lerp(s, t, fr);
                allRenderers[i].transform.localScale = Vector3.one * (1 - fr);
            }
            if (fr >= 1)
            {
                // Scale is restored after the pieces are hidden so the next Explode shows them at
                // full size; shadows come back on.
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    allRenderers[i].transform.localScale = Vector3.one;
                }
                explosionInAir.gameObject.SetActive(false);
                removeActive = false;

                for (int i = 0; i < allRenderers.Length; i++)
                {
                    allRenderers[i].shadowCastingMode = ShadowCastingMode.On;
                }
            }
        }
    }
}
