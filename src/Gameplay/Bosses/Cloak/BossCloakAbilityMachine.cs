/*
 * Switches the cloak arena from its intact look to its broken one. Start hides the morphing floor,
 * scrubbed animation, warp points, holed water and ripple-disabling trigger. ExplosionHappened
 * hides the intact floor renderer and water, shows all of those pieces, starts the floor animation
 * and impact particles, and reveals the warp points.
 */
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
    public class BossCloakAbilityMachine : MonoBehaviour
    {
        public BossWarpPointReveal warpPointReveal;
        public GameObject warpPointHolder;
        public GameObject triggerDisableRipples;
        [Space]
        public Renderer arenaFloor;
        public GameObject arenaFloorMorph;
        [Space]
        public AnimationScrub arenaAnimationScrub;
        public ParticleSystem impactParticles;
        [Space]
        public GameObject water;
        public GameObject waterWithHole;

        private void Start()
        {
            arenaFloorMorph.SetActive(false);
            arenaAnimationScrub.gameObject.SetActive(false);
            warpPointHolder.SetActive(false);
            waterWithHole.SetActive(false);
            triggerDisableRipples.SetActive(false);
        }
        
        /// <summary>
        /// Nothing here reverses these changes, so a second call only replays the activation and
        /// particles.
        /// </summary>
        public void ExplosionHappened()
        {
            arenaFloor.enabled = false;
            water.SetActive(false);
            arenaFloorMorph.SetActive(true);
            arenaAnimationScrub.gameObject.SetActive(true);
            arenaAnimationScrub.Activate();
            warpPointHolder.SetActive(true);
            waterWithHole.SetActive(true);
            triggerDisableRipples.SetActive(true);
            impactParticles.Play();
            warpPointReveal.SetActiveState();
        }
    }
}
