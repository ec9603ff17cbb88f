// Stand-in for the FEasing helper shipped with the FIMSpace packages: cubic easing between start and end for a value
// in 0..1 (the last argument is not used).
public static class FEasing
{
	public static float EaseOutCubic(float start, float end, float value, float ignore = 1f)
	{
		value--;
		end -= start;
		return end * (value * value * value + 1f) + start;
	}

	public static float EaseInOutCubic(float start, float end, float value, float ignore = 1f)
	{
		value /= 0.5f;
		end -= start;
		if (value < 1f) return end * 0.5f * value * value * value + start;
		value -= 2f;
		return end * 0.5f * (value * value * value + 2f) + start;
	}
}
