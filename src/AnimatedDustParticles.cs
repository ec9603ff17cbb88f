/*
 * Declares an empty component with no fields or methods of its own.
 */
using Unity.Mathematics;
using UnityEngine;

public class AnimatedDustParticles : MonoBehaviour
{
}
