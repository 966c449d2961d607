using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a collection of elements, each with an associated weight
/// which determines how likely it is for that element to be selected
/// in a random selection operation.
/// </summary>
/// <typeparam name="T">
/// The type of item contained in the collection.
/// </typeparam>
public class RandomWeightedOnProbability<T>
{
    /// <summary>
    /// Each entry stores the running total of weights up to and including itself, not its own
    /// weight.
    /// </summary>
    public struct Entry
    {
        public double _accumulatedWeight;
        public T _item;
    }

    List<Entry> _entries = new List<Entry>();
    double _accumulatedWeight;
    System.Random _rand = new System.Random();

    public List<Entry> _pEntries
    {
        get { return _entries; }
    }

    public void AddEntry(T item, double weight)
    {
        // Weights 2, 3, 5 are stored as 2, 5, 10. Removing an entry reduces the total and the
        // later running totals by its weight.
        _accumulatedWeight += weight;
        _entries.Add(new Entry { _item = item, _accumulatedWeight = _accumulatedWeight });
    }

    public void RemoveEntry(T item)
    {
        for (int i = _entries.Count - 1; i >= 0; i--)
        {
            if (EqualityComparer<T>.Default.Equals(_entries[i]._item, item))
            {
                double weight = _entries[i]._accumulatedWeight - (i > 0 ? _entries[i - 1]._accumulatedWeight : 0);
                _entries.RemoveAt(i);
                for (int j = i; j < _entries.Count; j++)
                {
                    Entry e = _entries[j];
                    e._accumulatedWeight -= weight;
                    _entries[j] = e;
                }
                _accumulatedWeight -= weight;
            }
        }      
    }

    public T GetRandom()
    {
        // r lies in [0, total). The first entry whose running total is at least r wins, so an
        // entry's chance equals its weight divided by the total.
        double r = _rand.NextDouble() * _accumulatedWeight;

        // If every weight is zero, r is 0 and the first entry is always returned.
        foreach (Entry entry in _entries)
        {
            if (entry._accumulatedWeight >= r)
            {
                return entry._item;
            }
        }
        return default(T); //should only happen when there are no entries
    }
}
