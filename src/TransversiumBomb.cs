/*
 * Holds a radius and a thickness; the private constructor records the most recently constructed
 * instance in the static field.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TransversiumBomb : MonoBehaviour {

    public static TransversiumBomb instance;
    private TransversiumBomb() {

        instance = this;

    }

    [Range(0, 12)]
    public float radius = 1;

    [Range(-1, 1)]
    public float thickness = 1;

}
