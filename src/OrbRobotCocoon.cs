/*
 * Holds the shell, robotFetus and light renderer that OrbRobotCocoonHandler animates;
 * enableAnimation lets the handler skip this cocoon.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class OrbRobotCocoon : MonoBehaviour
{
    public MeshRenderer lightRenderer;
    public Transform shell;
    public Transform robotFetus;
    public bool enableAnimation = true;
}
