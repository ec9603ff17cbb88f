/*
 * Runs a timed reveal sequence after the boss explosion, driven by the worm-hole mesh, a warp
 * point, a ground cover and the aperture plates. ExplosionHappened sets the start values, shows
 * the final hole and warp point, and arms the sequence. Update then advances one shared timer. The
 * timer drives several overlapping windows: the mesh fade and offset over duration, the
 * ground-base slide, eyelid blinking, the aperture cut at cutHoleTime, and a stop three seconds
 * after the aperture finishes.
 */
using CameraShake;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletAbilityMachine : MonoBehaviour
    {
        [Space]
        public float duration = 3f;
        
        public Transform warpPointHolder;
        public float meshOffsetTarget = 5f;
        public float meshHoleHoleRadiusTarget = 3f;
        [Space]
        public float warpPointTargetY = -30f;
        [Space] 
        public float apertureAdjustDuration = 0.5f;
        [Space] 
        public float groundBaseAdjustDuration = 0.5f;
        public BossWarpPointReveal warpPointReveal;
        public Transform groundBaseHole;
        public float groundBaseAdjustAmount;
        public WormHoles wormHoleController;
        public Transform finalHole;
        [Space] 
        public ParticleSystem impactParticles;
        [Space]
        public float warpPointDelay = 0.1f;
        public CameraShakeSettingsBase orbImpactCamShake;

        public AnimationCurve fadeCurve;
        [Space] 
        public float meshFadeTarget;
        public float cutHoleTime;
        
        private float timer;

        private Vector3 aperturePosStart;
        private Vector3 aperturePosTarget;
        private Vector3 groundBasePosStart;
        private Vector3 groundBasePosTarget;
        
        private bool isActive;
        private bool finished;

        /// <summary>
        /// Keeps the hole and warp point hidden until ExplosionHappened turns them on.
        /// </summary>
        private void Start()
        {
            finalHole.gameObject.SetActive(false);
            warpPointHolder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Must run once before Update does anything, because isActive starts false.
        /// </summary>
        public void ExplosionHappened()
        {
            // The plates' current local position becomes the open target, and they are pushed down
            // to y = -0.05 so the later cut can raise them back.
            aperturePosTarget = warpPointReveal.coverPlatesAnimator.transform.localPosition;
            aperturePosStart = aperturePosTarget;
            aperturePosStart.y = -0.05f;
            warpPointReveal.coverPlatesAnimator.transform.localPosition = aperturePosStart;

            Vector3 holeSize = new Vector3(13f, 100f, 13f);
            
            finalHole.transform.localScale = holeSize;
            
            warpPointHolder.gameObject.SetActive(true);
            finalHole.gameObject.SetActive(true);
            wormHoleController.AddHole(finalHole);
            
            // Start and target begin equal; Update sets only the target's y, as start.y +
            // groundBaseAdjustAmount.
            groundBasePosStart = groundBaseHole.localPosition;
            groundBasePosTarget = groundBasePosStart;

            // These match the Lerp start values in Update, so the first frame does not jump.
            wormHoleController.meshFade = 2f;
            wormHoleController.meshOffset = -5f;
            
            CameraShakeManager.Shake(orbImpactCamShake);
            impactParticles.Play();
            
            isActive = true;
        }

        private void Update()
        {
            // Once finished is set nothing else changes, so every value stays where the last frame
            // left it.
            if (finished)
            {
                return;
            }
            
            if (!isActive)
            {
                return;
            }
            
            timer += Time.deltaTime;
            
            // frac reaches 1 at duration, and fadeCurve reshapes it for the mesh and warp-point
            // moves.
            float frac = timer / this.duration;
            float animFrac = fadeCurve.Evaluate(frac);

            {
                wormHoleController.meshFade = Mathf.Lerp(2f, meshFadeTarget, animFrac);
                wormHoleController.meshOffset = Mathf.Lerp(-5f, meshOffsetTarget, animFrac);
                
                // move up warp point
                {
                    Vector3 pos = warpPointHolder.localPosition;
                    // Rises from -31 toward warpPointTargetY; with the default -30 and animFrac
                    // 0.5 this gives -30.5.
                    pos.y = Mathf.Lerp(-31f, warpPointTargetY, animFrac);
                    warpPointHolder.localPosition = pos;
                }
                
                // adjust ground base
                {
                    // Vector3.Lerp clamps groundFrac, so the base rests at its target after
                    // groundBaseAdjustDuration and is then hidden.
                    float groundFrac = timer / groundBaseAdjustDuration;
                    
                    groundBasePosTarget.y = groundBasePosStart.y + groundBaseAdjustAmount;

                    groundBaseHole.localPosition = Vector3.Lerp(groundBasePosStart, groundBasePosTarget, groundFrac);
                    if (groundFrac >= 1f)
                    {
                        groundBaseHole.gameObject.SetActive(false);
                    }
                }
                
                // blinking eyelids
                if (warpPointReveal.GetState() == BossWarpPointReveal.State.Idle)
                {
                    // Blinking starts delayBeforeBlink minus warpPointDelay before the cut; for
                    // example, cutHoleTime 2, delay 0.5 and warpPointDelay 0.1 trigger it after
                    // 1.6 s.
                    if (timer > (cutHoleTime - warpPointReveal.delayBeforeBlink) + warpPointDelay)
                    {
                        warpPointReveal.SetActiveState();
                    }
                }

                // cut apertures
                if (timer > cutHoleTime)
                {
                    wormHoleController.holeHoleRadius = meshHoleHoleRadiusTarget;

                    // apertureFrac runs 0 to 1 over apertureAdjustDuration after the cut, and Lerp
                    // clamps it past that point.
                    float apertureFrac = (timer - cutHoleTime) / apertureAdjustDuration;
                    warpPointReveal.coverPlatesAnimator.transform.localPosition = Vector3.Lerp(aperturePosStart, aperturePosTarget, apertureFrac);
                }
                
                // done
                if (timer > cutHoleTime + apertureAdjustDuration + 3f)
                {
                    // For example, cutHoleTime 2 and apertureAdjustDuration 0.5 end the sequence
                    // at 5.5 s.
                    finished = true;
                }
            }
        }
    }
}
