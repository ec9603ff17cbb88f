/*
 * At Start, deactivates or destroys one set of GameObjects and activates another, after
 * registering with SceneActivator in Awake; afterwards both arrays are emptied. When
 * IsContentActive reports true, the only work is optionally destroying the alternatives.
 */
using UnityEngine;

public class ConditionalDeactivation : MonoBehaviour
{
    public bool activeInEditor = true;

    public bool destroy;
	/// <summary>
	/// After each target that is acted on, this many non-null targets are passed over. Example: 2
	/// over targets a to f acts on c and f.
	/// </summary>
	public int skipBeforeDeactivating = 0;
    public GameObject[] targets;
    public GameObject[] alternativeTargets;

    void Awake() {
	    SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start() {
	    if (IsContentActive()) {
		    if (destroy && alternativeTargets != null) {
			    for (int i = 0, length = alternativeTargets.Length; i < length; i++) {
				    GameObject altT = alternativeTargets[i];
				    if (altT) {
					    Destroy(altT);
				    }
			    }
		    }

		    return;
	    }

	    int skip = skipBeforeDeactivating;
        if (targets != null) {
            for (int i = 0, length = targets.Length; i < length; i++) {
                GameObject t = targets[i];
                if (t == null)
                    continue;

                if (skip > 0) {
	                skip--;
	                continue;
                }

                if (destroy) {
	                Destroy(t);
                } else {
	                t.SetActive(false);
                }

                skip = skipBeforeDeactivating;
            }
        }

        if (alternativeTargets != null) {
            for (int i = 0, length = alternativeTargets.Length; i < length; i++) {
                GameObject t = alternativeTargets[i];
                if (t)
                    t.SetActive(true);
            }
        }

		// "Sleep" by setting the target & altenativeTargets arrays to zero length
        targets = new GameObject[0];
        alternativeTargets = new GameObject[0];
    }

    private bool IsContentActive() {
		// Fixed to true, so Start always takes the early-return branch.
		return true;
    }
}
