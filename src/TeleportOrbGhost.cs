/*
 * Shows a ghost at a given spot that shrinks and fades: LeaveGhost places and activates it, then
 * Update scales it down along scaleCurve and dims its light over three seconds before hiding it
 * again. Start detaches the ghost and its particle system from their parents and hides the ghost
 * until its first use. For an unlock teleport, the particles and light start on the next Update
 * instead of at once, and no sound is played.
 */
using UnityEngine;

using AnimationCurveClamped;

public class TeleportOrbGhost : MonoBehaviour
{
    public float fadeOutDuration;
    
    /// <summary>
    /// Seconds since LeaveGhost, or -1 while the ghost is inactive; Update animates only while it
    /// is zero or above.
    /// </summary>
    float _timer;
    Vector3 _initialScale;

    public ParticleSystem particleSystem;
    public Light pointLight;
    public AudioSourceController ghostAud;
    [ClampedCurve]
    public AnimationCurve scaleCurve;
    public Gradient lightColorGradient;

    void Awake()
    {
        _timer = -1;
        _initialScale = transform.localScale;
    }
    void Start()
    {
        //HACK: make these not be child objects
        transform.parent = null;
        // Once detached, the ghost and particles stay at the world positions LeaveGhost gives
        // them; the particle system sits next to the ghost in the hierarchy and is reset to unit
        // scale.
        particleSystem.transform.parent = null;
        particleSystem.transform.SetSiblingIndex(transform.GetSiblingIndex());
        particleSystem.transform.localScale = Vector3.one;

        pointLight.enabled = false;

        // Hidden until LeaveGhost activates it; Awake has already captured the initial scale.
        gameObject.SetActive(false);
    }

    bool playParticlesNextFrame = false;
    public void LeaveGhost(Vector3 position, bool isUnlockTeleport)
    {
        _timer = 0;
        transform.position = position;
        particleSystem.transform.position = position;

        gameObject.SetActive(true);

        // Stopping first makes Play restart the effect if the ghost is reused while its particles
        // are still playing.
        particleSystem.Stop();
        if(isUnlockTeleport){
            playParticlesNextFrame = true;
            return;
        } else {
            particleSystem.Play();
        }
        Audio.Play(ghostAud, this);
        pointLight.enabled = true;

        // With _timer at 0 this sets the light's starting state; for example, if scaleCurve(0) is
        // 0, intensity is 50 and the color is the gradient's start.
        float frac = scaleCurve.Evaluate(_timer/fadeOutDuration);
        pointLight.intensity = 50f * (1 - frac);
        pointLight.color = lightColorGradient.Evaluate(frac);
    }

    void Update()
    {
        if(playParticlesNextFrame){
            particleSystem.Play();
            playParticlesNextFrame = false;
            pointLight.enabled = true;
        }

        if(_timer >= 0)
        {
            _timer += Time.deltaTime;

            float frac = scaleCurve.Evaluate(_timer/fadeOutDuration);
            transform.localScale = Vector3.Lerp(_initialScale, Vector3.zero, frac);

            // The light fades and the ghost deactivates on a fixed 3 s clock, separate from
            // fadeOutDuration: at 1.5 s intensity is 25, and once lightFrac reaches 1 the ghost is
            // hidden however far the scale curve has run.
            float lightFrac = Mathf.Clamp01(_timer/3f);
            pointLight.intensity = 50f * (1 - lightFrac);
            pointLight.color = lightColorGradient.Evaluate(frac);

            if(lightFrac >= 1)
            {
                _timer = -1;
                gameObject.SetActive(false);
                pointLight.enabled = false;
            }
        }
    }
}
