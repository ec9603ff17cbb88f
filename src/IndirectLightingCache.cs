/*
 * Creatable asset that only stores four 3D textures: sh0, sh1x, sh1y and sh1z.
 */
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

[CreateAssetMenu(fileName = "Indirect Lighting Cache", menuName = "Indirect Lighting/Cache", order = 1)]
public class IndirectLightingCache : ScriptableObject
{

	public Texture3D sh0, sh1x, sh1y, sh1z;
}
