/*
 * Declares an empty MonoBehaviour with no members of its own.
 */
using UnityEngine;
using Welbelor.Achievements;

public class VerticalSliceDisableArea : MonoBehaviour {
}
