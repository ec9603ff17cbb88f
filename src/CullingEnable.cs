/*
 * Switches a hierarchy on and off when a CullingObject reports a culling change. Awake walks the
 * target hierarchy once and records what to toggle. For a subtree without any Animator it records
 * the whole GameObject. For a subtree with one, it records the enabled Behaviours, enabled
 * Colliders and non-kinematic Rigidbodies on each node. OnCullingChange flips only those recorded
 * items, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using UnityEngine;
using Object = UnityEngine.Object;

public class CullingEnable : MonoBehaviour {
	public CullingObject cullingObject;
	public Transform target;

#pragma warning disable CS0414
    /// <summary>
    /// Snapshots taken in Awake; objects or components enabled or added later are not tracked.
    /// </summary>
    [ReadOnly, SerializeField] private GameObject[] gameObjects;
    [ReadOnly, SerializeField] private Behaviour[] components;
    [ReadOnly, SerializeField] private Collider[] colliders;
    [ReadOnly, SerializeField] private Rigidbody[] rigidbodies;
#pragma warning restore CS0414

    void Awake() {
		if (!target) {
			target = transform;
		}
		if (!cullingObject) {
			cullingObject = GetComponent<CullingObject>();
		}
		// A CullingObject must be assigned or present on this GameObject, as it is dereferenced
		// here.
		cullingObject.OnCullingChange += OnCullingChange;

		List<GameObject> findGameObjects = new List<GameObject>();
		List<Behaviour> findComponents = new List<Behaviour>();
		List<Collider> findColliders = new List<Collider>();
		List<Rigidbody> findRigidbodies = new List<Rigidbody>();
		
		AddObject(target, ref findGameObjects, ref findComponents, ref findColliders, ref findRigidbodies);
		
		// Keeps the culling source from switching itself off; Remove does nothing if it was never
		// collected.
		findComponents.Remove(cullingObject);
		
		gameObjects = findGameObjects.ToArray();
		components = findComponents.ToArray();
		colliders = findColliders.ToArray();
		rigidbodies = findRigidbodies.ToArray();
	}

	void AddObject(Transform t, ref List<GameObject> findGameObjects, ref List<Behaviour> findComponents, ref List<Collider> findColliders, ref List<Rigidbody> findRigidbodies) {
		// A subtree with no Animator, inactive ones included, is recorded as one GameObject and
		// not descended into. One already inactive in the hierarchy is left out, so culling in
		// will not turn it on.
		if (t.GetComponentsInChildren<Animator>(true).Length == 0) {
			if (t.gameObject.activeInHierarchy) {
				findGameObjects.Add(t.gameObject);
			}
			return;
		}
		
		Behaviour[] tComps = t.GetComponents<Behaviour>();
		for (int i = 0, length = tComps.Length; i < length; i++) {
			Behaviour c = tComps[i];
			if (c.enabled) {
				findComponents.Add(c);
			}
		}
		
		// Colliders and Rigidbodies are not Behaviours, so they need their own lookups.
		Collider[] tColls = t.GetComponents<Collider>();
		for (int i = 0, length = tColls.Length; i < length; i++) {
			Collider c = tColls[i];
			if (c.enabled) {
				findColliders.Add(c);
			}
		}
		
		Rigidbody[] tRbs = t.GetComponents<Rigidbody>();
		for (int i = 0, length = tRbs.Length; i < length; i++) {
			Rigidbody c = tRbs[i];
			// Only non-kinematic bodies are recorded, so culling out can make them kinematic and
			// culling in restores their physics.
			if (!c.isKinematic) {
				findRigidbodies.Add(c);
			}
		}
		
		for (int i = 0, length = t.childCount; i < length; i++) {
			AddObject(t.GetChild(i), ref findGameObjects, ref findComponents, ref findColliders, ref findRigidbodies);
		}
	}

	void OnCullingChange(bool culledIn) {
		for (int i = 0, length = gameObjects.Length; i < length; i++) {
			gameObjects[i].SetActive(culledIn);
		}
		for (int i = 0, length = components.Length; i < length; i++) {
			components[i].enabled = culledIn;
		}
		for (int i = 0, length = colliders.Length; i < length; i++) {
			colliders[i].enabled = culledIn;
		}
		for (int i = 0, length = rigidbodies.Length; i < length; i++) {
			// Culling out sets isKinematic to true, which stops simulation; culling in sets it
			// back to false.
			rigidbodies[i].isKinematic = !culledIn;
		}
	}

	void OnDestroy() {
		if (cullingObject != null) {
			cullingObject.OnCullingChange -= OnCullingChange;
		}
	}
}
