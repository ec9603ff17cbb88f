/*
 * Empty MonoBehaviour; its Start and Update do nothing.
 */
using UnityEngine;

public class AvoidObject : MonoBehaviour {
    void Start () {}

    void Update () {}
}
