using System;

public static class ArrayExtensions
{
    public static bool IsNullOrEmpty<T>(this T[] array)
    {
        return array == null || array.Length == 0;
    }

    /// <summary>
    /// The elements that match, in order; empty for a null array.
    /// </summary>
    public static T[] FindAll<T>(this T[] array, Predicate<T> match)
    {
        if (array == null)
        {
            return new T[0];
        }
        return Array.FindAll(array, match);
    }
}
