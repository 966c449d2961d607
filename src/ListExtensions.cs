using System.Collections.Generic;

public static class ListExtensions
{
    /// <summary>
    /// Grows the list with default elements (null for references) until it holds at least count
    /// elements; a longer list is left as it is.
    /// </summary>
    public static void SetCountAtLeast<T>(this List<T> list, int count)
    {
        while (list.Count < count)
        {
            list.Add(default(T));
        }
    }
}
