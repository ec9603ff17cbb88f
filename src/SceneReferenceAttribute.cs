/*
 * A property attribute whose Match accepts only string values.
 */
using System;
using UnityEngine;

public class SceneReferenceAttribute : PropertyAttribute {
	public override bool Match(System.Object obj) {
		return (obj is string);
	}
}
