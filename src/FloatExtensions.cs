using UnityEngine;

public static class FloatExtensions
{
    /// <summary>
    /// Whether the two values are equal within float precision (Mathf.Approximately).
    /// </summary>
    public static bool Approximately(this float value, float other)
    {
        return Mathf.Approximately(value, other);
    }
}
