/// <summary>
/// Small int-keyed map over two parallel arrays kept in insertion order, so values[i] and
/// GetValueAt(i) walk the entries as they were added. Lookups are linear and allocate nothing; the
/// arrays grow only when the capacity is exceeded.
/// </summary>
public class DictionaryNoAlloc<T>
{
    public int count;
    public int[] keys;
    public T[] values;

    public DictionaryNoAlloc(int capacity)
    {
        if (capacity < 1)
        {
            capacity = 1;
        }
        keys = new int[capacity];
        values = new T[capacity];
    }

    /// <summary>
    /// Adds the pair; returns false and changes nothing when the key is already present.
    /// </summary>
    public bool TryAdd(int key, T value)
    {
        if (IndexOf(key) >= 0)
        {
            return false;
        }

        if (count == keys.Length)
        {
            System.Array.Resize(ref keys, count * 2);
            System.Array.Resize(ref values, count * 2);
        }

        keys[count] = key;
        values[count] = value;
        count++;
        return true;
    }

    /// <summary>
    /// The value stored under key, or default when the key is absent.
    /// </summary>
    public T GetValue(int key)
    {
        int index = IndexOf(key);
        return index >= 0 ? values[index] : default(T);
    }

    /// <summary>
    /// The value added index-th (0-based).
    /// </summary>
    public T GetValueAt(int index)
    {
        if (index < 0 || index >= count)
        {
            throw new System.ArgumentOutOfRangeException(nameof(index));
        }

        return values[index];
    }

    public void Clear()
    {
        System.Array.Clear(values, 0, count);
        count = 0;
    }

    private int IndexOf(int key)
    {
        for (int i = 0; i < count; i++)
        {
            if (keys[i] == key)
            {
                return i;
            }
        }

        return -1;
    }
}
