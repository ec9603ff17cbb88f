using UnityEngine;

public class CheatTeleportPoint : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        Universe.GetUniverseInParent(this).AddCheatTeleportPoint(transform);
    }
}
