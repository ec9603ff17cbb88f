/*
 * After Activate, one elapsed-time counter drives the animation pose, child cloak amounts and an
 * optional blend shape, instead of normal playback.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimationScrub : MonoBehaviour {

    public Animation animationScrub;
    public float mul;
    public float add;
    public SkinnedMeshRenderer skinnedMeshRenderer;

    private float time = 0;

    Cloakify[] cloaks;

    void Awake() {
        cloaks = GetComponentsInChildren<Cloakify>(true);
    }

    public void Activate() {
        enabled = true;
        animationScrub.Play();
        time = 0;
    }

    void Update() {
        time += Time.deltaTime;

        foreach (AnimationState state in animationScrub) {
            state.speed = 0f;

            // Speed 0 freezes playback. time/(time+1) eases toward 1; for example 1 s gives
            // sqrt(0.5) ≈ 0.71.
            state.normalizedTime = Mathf.Sqrt(time / (time + 1));
        }

        // Seeding with the instance ID repeats the same per-cloak exponents every frame. The saved
        // state is restored so other Random users are unaffected.
        var savedRandomState = Random.state;
        Random.InitState(this.GetInstanceID());
        foreach (var cloak in cloaks) {
            cloak.cloakify = Mathf.Pow(time / 10, Mathf.Exp((Random.value - 0.5f) * mul + add));
        }
        Random.state = savedRandomState;

        if (skinnedMeshRenderer) {
            // blendshape
            var shapeTime = Mathf.Clamp01(time * 2);
            // Ease-out: at time 0.25, shapeTime 0.5 becomes sqrt(0.75) ≈ 0.87, which is a weight
            // of 87.
            shapeTime = Mathf.Sqrt(1 - (1 - shapeTime) * (1 - shapeTime));
            skinnedMeshRenderer.SetBlendShapeWeight(0, shapeTime * 100);
        }
    }
}
