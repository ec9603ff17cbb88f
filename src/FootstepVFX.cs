/*
 * Subscribes to the player's footstep animation event and spawns a warp-platform ripple at the
 * event source's position, except on Transversium surfaces.
 */
using UnityEngine;

public class FootstepVFX : MonoBehaviour
{
    private Player player;
    AudioMaterialSelector materialSelector;

	// Use this for initialization
	void Start () 
	{
		player = Globals.player;
        if(AudioGlobals.instance == null)
        {
            // With no AudioGlobals instance, the handler is never registered, so no ripples are
            // spawned.
            return;
        }
        materialSelector = AudioGlobals.instance.playerAudio.materialSelector;
		player.audioFootstep.TryAddHandler(HandleFootstep);
	}

    void HandleFootstep(Object source, Object evtId)
    {
        if(materialSelector.detector.GetCurrentMaterial() == AudioMaterial.Material.Transversium)
        {
            return;
        }
        // The event source must be an AnimEventHandler, or the cast throws.
        WarpPlatformRipples.AddRipple(( (AnimEventHandler) source ).transform.position);
    }
	
    void OnDestroy()
    {
        if(player.HasObjectValue() && player.audioFootstep.HasObjectValue())
        {
		    player.audioFootstep.RemoveAllHandlersOnBehaviour(this);
        }
    }
}
