using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A dictionary that enumerates its entries in the order their keys were first added.
/// </summary>
public class OrderedDictionaryG<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    private Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
    private List<TKey> keys = new List<TKey>();

    public OrderedDictionaryG()
    {
    }

    public bool ContainsKey(TKey key)
    {
        return dict.ContainsKey(key);
    }

    /// <summary>
    /// Getting a missing key throws KeyNotFoundException; setting one adds it at the end.
    /// </summary>
    public TValue this[TKey key]
    {
        get { return dict[key]; }
        set
        {
            if (!dict.ContainsKey(key))
            {
                keys.Add(key);
            }
            dict[key] = value;
        }
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        foreach (TKey key in keys)
        {
            yield return new KeyValuePair<TKey, TValue>(key, dict[key]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
