using System;
using LitJson;
using UnityEngine;

public static class StringExtensions
{
    /// <summary>
    /// The JSON data the text holds, or null when it is empty or not valid JSON (logged as a
    /// warning).
    /// </summary>
    public static JsonData LoadJson(this string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        try
        {
            return JsonMapper.ToObject(text);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[LoadJson] Not valid JSON (" + e.Message + "): " + text);
            return null;
        }
    }
}
