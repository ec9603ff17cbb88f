/*
 * Fades in a spotlight, its light-volume scale, a fog volume's colour and a camera post-exposure
 * after TurnOnNeurons is called. Update runs a short timed state machine. The spotlight and fog
 * brightness are also scaled by the player's depth along spotLightFadeTransform.
 */
using UnityEngine;

public class TransporterBuilding : MonoBehaviour
{
    public Light spotLight;
    public FogVolume fogVolume;

    public Transform spotLightFadeTransform;
    public Transform lightVolumeTransform;

    public CameraBlendBoxTranslateFromPivot camPivot;
    ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;

    int neuronCounter;

    float spotlightStartIntensity;
    Color fogVolumeStartColor;

    Vector3 lightVolumeStartScale;
    Vector3 spotLightStartPos;

    enum MyState
    {
        idle,
        neuronsOn,
        bodyReceived,
        finished,
    }

    MyState myState;
    float stateTimer;

    /// <summary>
    /// Stores the authored light values as fade targets, then blacks them out while keeping the
    /// fog's alpha, and registers a camera modifier on camPivot.
    /// </summary>
    void Start()
    {
        myState = MyState.idle;
        spotlightStartIntensity = spotLight.intensity;
        lightVolumeStartScale = lightVolumeTransform.localScale;
        fogVolumeStartColor = fogVolume.color;
        spotLight.intensity = 0;
        fogVolume.color = new Color(0, 0, 0, fogVolumeStartColor.a);
        spotLightStartPos = spotLight.transform.position;

        lightVolumeTransform.localScale = Vector3.zero;

        externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
        camPivot.AddExternalModifier(externalCameraBlendBoxModifier);
    }

    /// <summary>
    /// Starting the timer at -2 makes neuronsOn last 2.5 seconds before bodyReceived begins.
    /// </summary>
    public void TurnOnNeurons()
    {
        myState = MyState.neuronsOn;
        stateTimer = -2;
    }

    void Update()
    {
        switch(myState)
        {
            case MyState.neuronsOn:
                {
                    stateTimer += Time.deltaTime;

                    if(stateTimer>0.5f)
                    {
                        myState = MyState.bodyReceived;
                        stateTimer = 0;
                    }
                }break;
            case MyState.bodyReceived:
                {
                    stateTimer += Time.deltaTime;
                    // Fades in between seconds 2 and 4 of bodyReceived with smoothstep, so at 3
                    // seconds frac is 0.5.
                    float frac = Mathf.InverseLerp(2, 4, stateTimer);
                    frac = Mathf.SmoothStep(0, 1, frac);

                    spotLight.intensity = Mathf.Lerp(0, spotlightStartIntensity, frac);
                    lightVolumeTransform.localScale = lightVolumeStartScale * frac;

                    // light shows less and less once you go deep into the transporter

                    float playerFrac = Mathf.InverseLerp(0, 100, spotLightFadeTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z);
                    // playerFrac is the player's local z in spotLightFadeTransform, mapped from 0
                    // to 100 onto 0 to 1 and clamped. At z 50 the light and fog are at half
                    // strength; at z 0 or below they are off.
                    spotLight.intensity *= playerFrac;

                    fogVolume.color = new Color(fogVolumeStartColor.r * frac * playerFrac, fogVolumeStartColor.g * frac * playerFrac, fogVolumeStartColor.b * frac * playerFrac, fogVolumeStartColor.a);

                    externalCameraBlendBoxModifier.postExposure = 1 * frac;

                    // Finishes only once fully faded in while the player's factor is 0. In
                    // finished, Update does nothing, so all values stay as last set.
                    if(frac>=1 && spotLight.intensity<=0)
                    {
                        myState = MyState.finished;
                    }
                } break;
        }
    }
}
