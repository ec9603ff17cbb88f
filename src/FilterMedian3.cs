/// <summary>
/// Median of the last three samples, which removes one-sample spikes: 1, 9, 2 gives 2. Until three
/// samples are in, the first sample fills the window.
/// </summary>
public class FilterMedian3
{
    private float a;
    private float b;
    private float c;
    private bool primed;

    public float Process(float value)
    {
        if (!primed)
        {
            a = value;
            b = value;
            primed = true;
        }
        else
        {
            a = b;
            b = c;
        }
        c = value;
        return System.Math.Max(System.Math.Min(a, b), System.Math.Min(System.Math.Max(a, b), c));
    }
}
