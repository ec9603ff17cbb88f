/*
 * Holds inspector settings only and has no methods. It has a material, meshes, and sliders grouped
 * under transform, randomization, player, bomb and stunning, plus two radii, instance counts and
 * render flags.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TransversiumHazards : MonoBehaviour
{
	public Material material;
	public Mesh[] meshes;

	//Transform
	[Header("Transform")]
	[Range(0f, 30f)]
	public float diameter;

	[Range(0f, 1f)]
	public float rotation;

	[Range(0f, 2f)]
	public float scale;

	//Randomization
	[Header("Randomization")]
	[Range(0f, 1f)]
	public float randomPosition;

	[Range(0f, 1f)]
	public float randomRotation;

	[Range(0f, 1f)]
	public float randomScale;

	[Range(0f, 1f)]
	public float randomSpin;

	//Player

	[Header("Player")]
	[Range(0f, 1f)]
	public float playerRotation;

	[Range(0f, 1f)]
	public float playerScale;

	[Range(0f, 1f)]
	public float playerSpin;

	[Range(0f, 1f)]
	public float playerBob;

	//Bomb
	[Header("Bomb")]
	public bool bombSpawn;

	[Range(0f, 1f)]
	public float bombScale;

	[Range(0f, 1f)]
	public float bombRotation;

	[Range(0f, 1f)]
	public float bombSpin;

	[Range(0f, 1f)]
	public float bombBob;

	//Stunning
	[Header("Stunning")]
	[Range(0f, 1f)]
	public float stunned;

	/// <summary>
	/// Unlike the sliders around them, innerRadius and outterRadius have no range limit.
	/// </summary>
	public float innerRadius;
	public float outterRadius;
	public bool indirect;

	/// <summary>
	/// The limits are written as floats, but on an int field Range gives an integer slider, so
	/// instances runs from 1 to 256.
	/// </summary>
	[Range(1f, 256f)]
	public int instances = 32;
	[Range(1f, 32f)]
	public int instances2 = 32;

	[Range(0f, 1f)]
	public float dilation = 0.5f;

	public bool render = true;
	public bool render2 = true;
}
