/*
 * Runs the end sequence's culling as a state machine ticked from Update. Activating the charge
 * device disables the global culling manager and culls out later universes. The warping phase then
 * culls out universes already passed and culls in the current and next one around their pivots.
 * Culling out is spread over frames: each pass stops after culling the first object not marked
 * negligible in cost, and the next Update resumes, skipping objects already culled out.
 */
using Welbelor;
using UnityEngine;

public class EndSequenceCulling : MonoBehaviour {
	private const    int            universesToPreload = 1;
	
	public TrailerWarpAnimation trailerWarpAnimation;
	public FinalChargeDeviceStructure finalChargeDeviceStructure;

	public GuidReference[] pivot_refs;
	public GuidReference[] universe_refs;
	public GuidReference   postWarpUniverseRef;

	private Transform[]    pivots;
	private Universe[]     universes;
	private Universe       postWarpUniverse;

	private int            sequenceIndex;

	private State          state;
	
	private void Awake ()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start () {
		// Both arrays use pivot_refs' length, so universe_refs needs at least that many entries; a
		// pivot reference without an object stands for the player.
		int len = pivot_refs.Length;
		pivots    = new Transform[len];
		for (int i = 0; i < len; i++) {
			GuidReference guid = pivot_refs[i];
			if (guid.gameObject) {
				pivots[i] = guid.gameObject.transform; 
			} else {
				// player
				pivots[i] = Globals.player.transform;
			}
		}

		universes = new Universe[len];
		for (int i = 0; i < len; i++) {
			universes[i] = universe_refs[i].gameObject.GetComponent<Universe>();
		}

		if (postWarpUniverseRef.gameObject != null) {
			postWarpUniverse = postWarpUniverseRef.gameObject.GetComponent<Universe>();
		}

		finalChargeDeviceStructure.OnActivate += OnChargeDeviceActive;

		state = State.Idle;
	}
	
	// called by SceneWideSequenceStateMachine
	public void SetCullOutState() {
		Globals.cullingManager.isCullingEnabled = false;

		sequenceIndex = 0;
		state = State.CullOut;
	}

	private void CullOutState () {
		// Starts two past sequenceIndex, which is 0 here, so universes 0 and 1 are left as they
		// are.
		for (int i = sequenceIndex + 1 + 1, len = universes.Length; i < len; i++) {
			Universe universe = universes[i];
			if (CullOutUniverse(universe)) {
				continue;
			}
			return;
		}

		if (postWarpUniverse != null) {
			postWarpUniverse.CullIndirectAndShadow(false);
		}
		SetWarpingOutState();
	}

	private void SetWarpingOutState() {
		state = State.WarpingOut;
	}

	private void WarpingOutState () {
		sequenceIndex = trailerWarpAnimation.GetSequenceIndex();
		if (trailerWarpAnimation.flip) {
			// With flip set, the index lies past the last universe, so every universe is culled
			// out, the cull-in loop does not run and the post-warp universe is culled in.
			sequenceIndex = universes.Length;
		}

		// explicit cull out of post warp universe
		if (sequenceIndex >= pivots.Length || trailerWarpAnimation.flip) {
			if (postWarpUniverse != null && !postWarpUniverse.GetCulledIn()) {
				postWarpUniverse.CullIndirectAndShadow(true);
			}
		}

		// cull out previous universes
		for (int i = 0; i < sequenceIndex; i++) {
			Universe universe = universes[i];
			if (universe.GetCulledIn()) {
				universe.CullIndirectAndShadow(false);
			}
			
			if (CullOutUniverse(universe)) {
				continue;
			}
			// Ends the frame before the cull-in and the frame-time report; the next Update resumes
			// the out-culling.
			return;
		}

		// cull v
		var maxIndex = Mathf.Min(sequenceIndex + 1, pivots.Length - 1); // max preload universes
		for (int i = sequenceIndex; i <= maxIndex; i++) {
			// culls in
			Universe universe  = universes[i];
			Vector3  pivotPos = pivots[i].position;

			universe.UpdateCullingObjects(pivotPos, false);
			if (!universe.GetCulledIn()) {
				universe.CullIndirectAndShadow(true);
			}
		}

		FrameTimeConductor.Instance.SetOperationDone(FrameTimeConductor.Operation.AssemblyCulling);
	}
	
	// update

	private void Update () {
		switch (state) {
			case State.Idle:    break;
			
			case State.CullOut: CullOutState(); break;
			
			case State.WarpingOut: WarpingOutState(); break;
			
			case State.Complete: break;
		}
	}
	
	/// <summary>
	/// Walks the objects backwards and returns false right after culling one object of
	/// non-negligible cost; true means nothing costly was left culled in.
	/// </summary>
	private bool CullOutUniverse(Universe univsere) {
		var cullingObjects = univsere.GetCullingObjects();
		for (int j = cullingObjects.Count - 1; j >= 0; j--) {
			CullingObject cullingObject = cullingObjects[j];
			if (cullingObject.GetCulledIn()) {
				cullingObject.SetCulledIn(false, true);
				if (!cullingObject.negligibleCullingCost) {
					return false;
				}
			}
		}

		return true;
	}

	// event callbacks

	private void OnChargeDeviceActive () {
		// Only an activation while Idle starts the sequence.
		if (state == State.Idle) {
			SetCullOutState();
		}
	}
	
	// debug
	private void DebugInfo () {
		int len = universes.Length;
		for (int i = 0; i < len; i++) {
			Transform pivot    = pivots[i];
			Universe  universe = universes[i];
			
			Vector3 pivotPos = pivot.transform.position;
			var     objs     = universe.GetCullingObjects();
			for (int j = 0, m = objs.Count; j < m; j++) {
				CullingObject obj = objs[j];
				if (!obj.enabled) continue;
				obj.IsPosInsideBounds(pivotPos);
			}
		}
	}
	
	private enum State {
		Unknown,
		Idle, // Ready for activation
		CullOut, // Cull out culling objects
		WarpingOut, // universes[sequenceIndex] -> universes[sequenceIndex + 1] is doing a anymation
		Complete
	}
}
