/*
 * Runs a one-shot sequence that opens the cover plates and re-enables a warp point after an
 * explosion. Start gives the lights a private black material copy and blocks warping.
 * ExplosionHappened shows the hidden renderers, raises the plates slightly and starts the
 * countdown. Update then waits delayBeforeBlink seconds, blinks the lights along blinkCurve for
 * blinkDuration, fires the plate trigger, and about 0.1 s later enables a slow warp and stops
 * doing anything.
 */
using DG.Tweening;
using UnityEngine;

public class BossTransversiumAbilityMachine : MonoBehaviour
{
    public Material glassMaterial;
    public Material transversiumMaterial;
    public Renderer[] renderersToToggleOnAtExplosion;
    public Transform transversiumElementsParent;

    public WarpPoint warpPoint;
    public Animator coverPlatesAnimator;

    [Space]
    public Renderer[] lights;
    public Material lightMaterial;
    public AnimationCurve blinkCurve;

    Renderer[] transRenderers;
    int transCounter;
    float transTimer;

    public float delayBeforeBlink = 7.5f;
    public float blinkDuration = 2f;

    int _activate = Animator.StringToHash("_Activate");

    bool coverPlatesOpened;
    float coverPlatesOpeningTimer;

    bool finished;

    float timer;
    bool isActive;

    float blinkTimer;

    static int emissionColorId = Shader.PropertyToID("_EmissionColor");

    Material lightMaterialInstance;

    void Start()
    {
        // Copying the material means the emission changes in Update reach only these lights, not
        // every renderer that shares lightMaterial.
        lightMaterialInstance = new Material(lightMaterial);

        lightMaterialInstance.SetColor("_BaseColor", Color.black);
        lightMaterialInstance.SetColor(emissionColorId, Color.black);
        for (int i = 0; i < lights.Length; ++i)
        {
            lights[i].sharedMaterial = lightMaterialInstance;
        }

        warpPoint.DisableCanWarp();
    }

    public void ExplosionHappened()
    {
        isActive = true;
        for (int i = 0; i < renderersToToggleOnAtExplosion.Length; ++i)
        {
            renderersToToggleOnAtExplosion[i].enabled = true;
        }

        // Space.World moves the plates 0.05 units along world up, whatever their own rotation is.
        coverPlatesAnimator.transform.Translate(Vector3.up * 0.05f, Space.World);

        Globals.abilityUnlockActive = true;
    }

    void Update()
    {
        if (finished)
            return;

        if (coverPlatesOpened)
        {
            coverPlatesOpeningTimer += Time.deltaTime;
            if (coverPlatesOpeningTimer > 0.1f)
            {
                warpPoint.SetNextWarpToSlowWarp();
                warpPoint.EnableCanWarp();
                // From here every Update returns at once, so the warp point is configured a single
                // time.
                finished = true;
            }
        }
        else if (isActive)
        {
            timer += Time.deltaTime;
            if (timer > delayBeforeBlink)
            {
                blinkTimer += Time.deltaTime;
                // blinkCurve is sampled in seconds since blinking began, so its time axis should
                // span 0 to blinkDuration; b = 0 gives black emission and b = 1 gives white.
                float b = blinkCurve.Evaluate(blinkTimer);
                lightMaterialInstance.SetColor(emissionColorId, Color.Lerp(Color.black, Color.white, b));

                // Setting coverPlatesOpened moves Update into the first branch, so the trigger
                // fires only once.
                if (blinkTimer > blinkDuration)
                {
                    coverPlatesAnimator.SetTrigger(_activate);
                    coverPlatesOpened = true;
                }
            }
        }
    }
}
