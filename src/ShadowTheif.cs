/*
 * Before each camera culls, removes every command buffer on the scene's sun light. It then adds
 * one that, after the shadow map is rendered, binds the active target as the global texture
 * universe_ShadowMapTexture. Clearing first keeps buffers from piling up across cameras and
 * frames.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class ShadowTheif : MonoBehaviour {

    void OnEnable() {

        Camera.onPreCull += PreCull;

    }

    void OnDisable() {

        Camera.onPreCull -= PreCull;

    }

    void PreCull(Camera cam) {

        RenderSettings.sun.RemoveAllCommandBuffers();

        CommandBuffer commandBuffer = new CommandBuffer();
        commandBuffer.SetGlobalTexture("universe_ShadowMapTexture", BuiltinRenderTextureType.CurrentActive);
        RenderSettings.sun.AddCommandBuffer(LightEvent.AfterShadowMap, commandBuffer);

    }

}
