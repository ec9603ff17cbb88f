using UnityEngine;

/// <summary>
/// A reusable character buffer for debug text. Numbers are written digit by digit into the buffer,
/// so building a line allocates nothing while it fits the capacity; the buffer doubles when it
/// does not.
/// </summary>
public class MutableString
{
    private char[] buffer;
    private int length;

    public int Length { get { return length; } }

    public char this[int idx] { get { return buffer[idx]; } }

    public MutableString(int capacity)
    {
        buffer = new char[Mathf.Max(capacity, 1)];
        length = 0;
    }

    public static MutableString operator +(MutableString mstr, string str)
    {
        mstr.Add(str);
        return mstr;
    }

    public void Clear()
    {
        length = 0;
    }

    public void Set(string str)
    {
        length = 0;
        AddString(str);
    }

    public void Add(string str)
    {
        AddString(str);
    }

    public void Add(string label, int value)
    {
        AddString(label);
        AddInt(value);
    }

    /// <summary>
    /// Floats after a label get two decimals: 16.6667 gives "16.67".
    /// </summary>
    public void Add(string label, float value)
    {
        AddString(label);
        AddFloat(value, 1, 2);
    }

    /// <summary>
    /// The counter's average (else its last sample) and, with showRange, its window's minimum and
    /// maximum: "16.67 [15.10 - 18.20]".
    /// </summary>
    public void Add(string label, BitCode.Performance.PerformanceCounter counter, bool showAverage, bool showRange)
    {
        AddString(label);
        if (counter == null)
        {
            AddString("-");
            return;
        }
        AddFloat(showAverage ? counter.Average : counter.Last, 1, 2);
        if (showRange)
        {
            AddString(" [");
            AddFloat(counter.Min, 1, 2);
            AddString(" - ");
            AddFloat(counter.Max, 1, 2);
            AddChar(']');
        }
    }

    public void Add(string label, Resolution resolution)
    {
        AddString(label);
        AddInt(resolution.width);
        AddString(" x ");
        AddInt(resolution.height);
    }

    public void AddString(string str)
    {
        if (str == null)
        {
            return;
        }
        EnsureCapacity(length + str.Length);
        str.CopyTo(0, buffer, length, str.Length);
        length += str.Length;
    }

    /// <summary>
    /// Exactly width characters: longer strings are cut, shorter ones padded with spaces.
    /// </summary>
    public void AddStringFixed(string str, int width)
    {
        int count = str == null ? 0 : Mathf.Min(str.Length, width);
        EnsureCapacity(length + width);
        for (int i = 0; i < count; i++)
        {
            buffer[length++] = str[i];
        }
        AddCharRepeated(' ', width - count);
    }

    public void AddChar(char c)
    {
        EnsureCapacity(length + 1);
        buffer[length++] = c;
    }

    public void AddCharRepeated(char c, int count)
    {
        if (count <= 0)
        {
            return;
        }
        EnsureCapacity(length + count);
        for (int i = 0; i < count; i++)
        {
            buffer[length++] = c;
        }
    }

    public void AddInt(int value)
    {
        AddLong(value);
    }

    public void AddLong(long value)
    {
        AddLongRightJustified(value, 0);
    }

    public void AddIntRightJustified(int value, int width)
    {
        AddLongRightJustified(value, width);
    }

    /// <summary>
    /// Pads with spaces on the left up to width; a wider number is written in full.
    /// </summary>
    public void AddLongRightJustified(long value, int width)
    {
        bool negative = value < 0;
        // Digits are produced from the unsigned magnitude so long.MinValue works too.
        ulong magnitude = negative ? (ulong)(-(value + 1)) + 1 : (ulong)value;
        int digits = CountDigits(magnitude);
        int total = digits + (negative ? 1 : 0);
        AddCharRepeated(' ', width - total);
        if (negative)
        {
            AddChar('-');
        }
        AddDigits(magnitude, digits);
    }

    /// <summary>
    /// Fixed-point text right-justified in intDigits + 1 + decimals columns: (0.5, 4, 3) gives
    /// "   0.500". The value is rounded to the last decimal.
    /// </summary>
    public void AddFloat(float value, int intDigits, int decimals)
    {
        if (float.IsNaN(value) || float.IsInfinity(value))
        {
            string text = float.IsNaN(value) ? "NaN" : (value > 0 ? "Inf" : "-Inf");
            AddCharRepeated(' ', intDigits + 1 + decimals - text.Length);
            AddString(text);
            return;
        }
        decimals = Mathf.Clamp(decimals, 0, 9);
        ulong scale = 1;
        for (int i = 0; i < decimals; i++)
        {
            scale *= 10;
        }
        double scaled = System.Math.Round(System.Math.Abs((double)value) * scale, System.MidpointRounding.AwayFromZero);
        ulong fixedPoint = scaled >= ulong.MaxValue ? ulong.MaxValue : (ulong)scaled;
        bool negative = value < 0 && fixedPoint != 0;
        ulong intPart = fixedPoint / scale;
        ulong fracPart = fixedPoint % scale;

        int intLength = CountDigits(intPart) + (negative ? 1 : 0);
        AddCharRepeated(' ', intDigits - intLength);
        if (negative)
        {
            AddChar('-');
        }
        AddDigits(intPart, CountDigits(intPart));
        if (decimals > 0)
        {
            AddChar('.');
            AddDigits(fracPart, decimals);
        }
    }

    /// <summary>
    /// "(x, y, z)" with two decimals each.
    /// </summary>
    public void AddVector3(Vector3 v)
    {
        AddChar('(');
        AddFloat(v.x, 1, 2);
        AddString(", ");
        AddFloat(v.y, 1, 2);
        AddString(", ");
        AddFloat(v.z, 1, 2);
        AddChar(')');
    }

    public string GetString()
    {
        return new string(buffer, 0, length);
    }

    public override string ToString()
    {
        return GetString();
    }

    private static int CountDigits(ulong value)
    {
        int digits = 1;
        while (value >= 10)
        {
            value /= 10;
            digits++;
        }
        return digits;
    }

    /// <summary>
    /// Writes exactly count digits, with leading zeros when the value is shorter.
    /// </summary>
    private void AddDigits(ulong value, int count)
    {
        EnsureCapacity(length + count);
        for (int i = count - 1; i >= 0; i--)
        {
            buffer[length + i] = (char)('0' + (int)(value % 10));
            value /= 10;
        }
        length += count;
    }

    private void EnsureCapacity(int needed)
    {
        if (needed > buffer.Length)
        {
            System.Array.Resize(ref buffer, Mathf.Max(needed, buffer.Length * 2));
        }
    }
}
