/*
 * Maps a pair of keys to a value by keeping an inner Dictionary<T2,T3> under each first key.
 * Reading an unknown first key through the indexer adds an empty inner dictionary, while
 * ContainsKey(key1, key2) checks without adding anything.
 */
using System.Collections.Generic;


public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    /// <summary>
    /// The indexer has a getter only, so through this type inner dictionaries can't be replaced.
    /// </summary>
    public Dictionary<T2, T3> this[T1 key] 
    { 
        get 
        {
            if (!base.ContainsKey(key))
                base.Add(key, new Dictionary<T2, T3>());

            Dictionary<T2, T3> secondaryDictionary;
            base.TryGetValue(key, out secondaryDictionary);
            return secondaryDictionary;
        } 
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> secondaryDictionary;
        base.TryGetValue(key1, out secondaryDictionary);

        if (secondaryDictionary == null)
            return false; // first key not found

        return secondaryDictionary.ContainsKey(key2);
    }
}
