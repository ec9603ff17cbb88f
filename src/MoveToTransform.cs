/*
 * Holds a GuidReference to a transform; this class body adds no behaviour.
 */
using UnityEngine;

public class MoveToTransform : UniverseBehaviour
{
	public GuidReference transformReference;
}
