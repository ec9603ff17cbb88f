/*
 * Publishes this object's position, plus three marker transforms and precomputed shadow falloff
 * terms, as global shader vectors every LateUpdate. Nothing is sent until left, right and top are
 * all assigned. The private constructor records the most recently constructed instance in the
 * static field.
 */
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

[ExecuteInEditMode]
public class PlayerToShader : MonoBehaviour {

    public static PlayerToShader instance;
    private PlayerToShader() {

        instance = this;

    }

    public Transform left;
    public Transform right;
    public Transform top;
    public float size;
    public float softnessDirect;
    public float softnessIndirect;
    public float alphaDirect;
    public float alphaIndirect;
    public float radius;

    void OnEnable() {



    }

    void OnDisable() {



    }

    void LateUpdate() {

        Transform player = transform;

        if (!player)
            return;

        if (!left || !right || !top)
            return;

        // Positions are padded with w = 0, and the Diff vectors run from top to each side marker.
        Shader.SetGlobalVector("_PlayerPosition", player.position);
        Shader.SetGlobalVector("_PlayerShadowLeft", float4(left.position, 0));
        Shader.SetGlobalVector("_PlayerShadowRight", float4(right.position, 0));
        Shader.SetGlobalVector("_PlayerShadowLeftDiff", float4(left.position - top.position, 0));
        Shader.SetGlobalVector("_PlayerShadowRightDiff", float4(right.position - top.position, 0));
        Shader.SetGlobalVector("_PlayerShadowCenter", float4(top.position, 0));
        // For each softness s this sends -0.5/s^2 and size^2*0.5/s^2: softnessDirect 2 with size 1
        // gives -0.125 and 0.125.
        Shader.SetGlobalVector("_PlayerShadowParams", float4(-0.5f / (softnessDirect * softnessDirect), size * size * 0.5f / (softnessDirect * softnessDirect), -0.5f / (softnessIndirect * softnessIndirect), size * size * 0.5f / (softnessIndirect * softnessIndirect)));
        // Each alpha is paired with its complement, so alphaDirect 0.3 sends 0.3 and 0.7.
        Shader.SetGlobalVector("_PlayerShadowAlpha", float4(alphaDirect, 1 - alphaDirect, alphaIndirect, 1 - alphaIndirect));
        // Sends the inverse squared radius: a radius of 2 gives 0.25.
        Shader.SetGlobalVector("_PlayerShadowRadius", float4(1 / (radius * radius), 0, 0, 0));

    }

}
