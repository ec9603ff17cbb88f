/*
 * Holds per-axis sine oscillators that turn a time value into rotation offsets and a field-of-view
 * offset, each multiplied by allScale.
 */
using System;
using UnityEngine;

namespace CameraShake
{

	public class CameraShakeAnim : MonoBehaviour
	{
		[Serializable]
		public struct ShakeAnim
		{
			public float scale;
			public float oscillatorFrequency;
			public float oscillatorOffset;

			/// <summary>
			/// Frequency is in cycles per unit of t and the offset is in cycles. Example: frequency
			/// 2, offset 0.25 and t 0 give sin(π/2) times scale, which is the full scale.
			/// </summary>
			public float Sample( float t )
			{
				return Mathf.Sin( ( t * oscillatorFrequency + oscillatorOffset ) * 2 * Mathf.PI ) * scale;
			}
		}
		public ShakeAnim fov = new ShakeAnim();
		public ShakeAnim x = new ShakeAnim();
		public ShakeAnim y = new ShakeAnim();
		public ShakeAnim z = new ShakeAnim();
		[HideInInspector] public float time = 0;
		[HideInInspector] public float startFov = 0;
		public float allScale;

		public Vector3 GetRotationValues(float t)
		{
			return new Vector3(x.Sample(t),y.Sample(t),z.Sample(t)) * allScale;
		}

		public float GetFovValues(float t)
		{
			return fov.Sample(t) * allScale;
		}
	}
}
