/*
 * Empty component kept in edit mode and marked RemoveForBuild.
 */
using UnityEngine;

[RemoveForBuild] [ExecuteInEditMode]
public class IndirectShading : MonoBehaviour
{
}
