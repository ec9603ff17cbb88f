/*
 * Prepares a trailer shot at a warp pedestal. Start disables the pedestal, puts it in trailer mode
 * and pushes fixed zoom values into this pivot handler and into another scene's handler and warp
 * point. When the player enters carrying the orb at index 1 in Cheat.instance.orbs, the pedestal
 * becomes usable and Update pulls its custom camera target toward the orb at index 0.
 */
using UnityEngine;

public class CustomCamTrailer_PrepareForWarp : MonoBehaviour
{
	public float blendTime = 2f;

	public WarpPedestal warpPedestal;

	public CameraBlendBoxTranslateFromPivot camPivot;

	public GuidReference otherSceneCamPivot_ref;

	public GuidReference otherSceneWarpPoint_ref;

	private bool active;

	private float timer;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		warpPedestal.disableUse = true;
		warpPedestal.trailerMode = true;
		camPivot.externalZoom = -1.25f;
		GameObjectExtensions.GetComponentNoAlloc<CameraBlendBoxTranslateFromPivot>(otherSceneCamPivot_ref.gameObject).externalZoom = -0.5f;
		GameObjectExtensions.GetComponentNoAlloc<WarpPoint>(otherSceneWarpPoint_ref.gameObject).zoomAtWarppoint = 0.1f;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other == Globals.player.collider && Globals.player.GetCarriedOrb() == Cheat.instance.orbs[1])
		{
			active = true;
			timer = 0f;
			warpPedestal.disableUse = false;
		}
	}

	private void Update()
	{
		if (active)
		{
			timer += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, blendTime, timer);
			// t grows from 0 to 1 over blendTime and is applied to the already-moved position, so
			// the target closes in faster than linearly and sits on the orb once t reaches 1.
			warpPedestal.customCameraTarget.position = Vector3.Lerp(warpPedestal.customCameraTarget.position, Cheat.instance.orbs[0].transform.position, t);
		}
	}
}
