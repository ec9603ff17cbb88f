using UnityEngine;

namespace AnimationCurveClamped
{
    /// <summary>
    /// Edits the AnimationCurve field in a curve editor clamped to the box xMin..xMax, yMin..yMax
    /// (0..1 on both axes unless given). No effect at runtime.
    /// </summary>
    public class ClampedCurveAttribute : PropertyAttribute
    {
        public readonly float xMin;
        public readonly float xMax;
        public readonly float yMin;
        public readonly float yMax;

        public ClampedCurveAttribute() : this(0f, 1f, 0f, 1f)
        {
        }

        public ClampedCurveAttribute(float xMin, float xMax, float yMin, float yMax)
        {
            this.xMin = xMin;
            this.xMax = xMax;
            this.yMin = yMin;
            this.yMax = yMax;
        }
    }
}
