using System;
using System.Collections.Generic;

public static class EnumUtils
{
    /// <summary>
    /// Every distinct value of the enum, in the order Enum.GetValues gives them, except the excluded
    /// ones.
    /// </summary>
    public static T[] CreateValueArray<T>(T[] excluded = null) where T : struct, Enum
    {
        List<T> values = new List<T>();
        foreach (T value in (T[])Enum.GetValues(typeof(T)))
        {
            if (values.Contains(value))
            {
                continue;
            }
            if (excluded != null && Array.IndexOf(excluded, value) >= 0)
            {
                continue;
            }
            values.Add(value);
        }
        return values.ToArray();
    }
}
