/*
 * Demonstrates inspector attributes on serialized fields: Range shows a bounded slider, and Space
 * plus Header add a gap and a title above later fields.
 */
using UnityEngine;

public class ExamplePropertyAttributes : MonoBehaviour
{
	// normal property 
	public int aNumber = 7;

	[Range(0, 10)]
	public int anotherNumber = 8;

	[Range(-1.0f, 1.0f)]
	public float aFloatingPointNumber = 8.0f;

	public string totallyAString = "yo";

	[Space(20)]
	[Header("Advanced properties")]
	public int secretNumber = 7;

	public int weirdThing = 8;

	public float thingabob = 8.0f;

	public string doodadString = "yo";
}
