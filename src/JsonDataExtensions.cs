using System;
using System.Globalization;
using System.Text;
using LitJson;

/// <summary>
/// Safe reads from JSON data. Every reader accepts a null receiver. The Try*Value readers take
/// the value only from its own JSON type unless a flag allows a conversion from another type.
/// </summary>
public static class JsonDataExtensions
{
    #region Children

    /// <summary>
    /// The child under the key, or null when the data is not an object or has no such key.
    /// </summary>
    public static JsonData TryGet(this JsonData data, string key)
    {
        if (!data.Contains(key))
        {
            return null;
        }
        return data[key];
    }

    /// <summary>
    /// The child under the key when it is of the expected type, else null.
    /// </summary>
    public static JsonData TryGet(this JsonData data, string key, JsonType expectedType)
    {
        JsonData child = data.TryGet(key);
        if (child == null || child.GetJsonType() != expectedType)
        {
            return null;
        }
        return child;
    }

    public static bool Contains(this JsonData data, string key)
    {
        return data != null && key != null && data.IsObject && data.ContainsKey(key);
    }

    /// <summary>
    /// The child under the key as text (a number or bool child is converted), or null.
    /// </summary>
    public static string TryGetString(this JsonData data, string key)
    {
        string value;
        return data.TryGetStringChildValue(key, out value, true) ? value : null;
    }

    /// <summary>
    /// The child under the key as an int (a whole double or a numeric string is converted), or
    /// the default when it is missing or not such a number.
    /// </summary>
    public static int TryGetInt(this JsonData data, string key, int defaultValue)
    {
        int value;
        return data.TryGetIntChildValue(key, out value, true, true, false) ? value : defaultValue;
    }

    public static bool TryGetIntChildValue(this JsonData data, string key, out int value, bool allowWholeDouble, bool allowString, bool allowBool)
    {
        return data.TryGet(key).TryGetIntValue(out value, allowWholeDouble, allowString, allowBool);
    }

    public static bool TryGetFloatChildValue(this JsonData data, string key, out float value, bool allowString)
    {
        return data.TryGet(key).TryGetFloatValue(out value, allowString);
    }

    public static bool TryGetStringChildValue(this JsonData data, string key, out string value, bool allowNonString)
    {
        return data.TryGet(key).TryGetStringValue(out value, allowNonString);
    }

    #endregion

    #region Values

    /// <summary>
    /// A JSON bool; with allowNumber a number (non-zero is true), with allowString "true" or
    /// "false" in any case.
    /// </summary>
    public static bool TryGetBoolValue(this JsonData data, out bool value, bool allowNumber, bool allowString)
    {
        value = false;
        if (data == null) { return false; }

        if (data.IsBoolean)
        {
            value = (bool)data;
            return true;
        }
        if (allowNumber && (data.IsInt || data.IsLong || data.IsDouble))
        {
            value = data.IsDouble ? (double)data != 0.0 : (long)data != 0L;
            return true;
        }
        if (allowString && data.IsString)
        {
            return bool.TryParse(((string)data).Trim(), out value);
        }
        return false;
    }

    /// <summary>
    /// A JSON integer within int range; with allowWholeDouble a double with no fraction, with
    /// allowString a string holding an integer, with allowBool a bool as 1 or 0.
    /// </summary>
    public static bool TryGetIntValue(this JsonData data, out int value, bool allowWholeDouble, bool allowString, bool allowBool)
    {
        value = 0;
        long longValue;
        if (!data.TryGetLongValue(out longValue, allowWholeDouble, allowString, allowBool)) { return false; }
        if (longValue < int.MinValue || longValue > int.MaxValue) { return false; }

        value = (int)longValue;
        return true;
    }

    /// <summary>
    /// A JSON integer; with allowWholeDouble a double with no fraction, with allowString a string
    /// holding an integer, with allowBool a bool as 1 or 0.
    /// </summary>
    public static bool TryGetLongValue(this JsonData data, out long value, bool allowWholeDouble, bool allowString, bool allowBool)
    {
        value = 0L;
        if (data == null) { return false; }

        if (data.IsInt || data.IsLong)
        {
            value = (long)data;
            return true;
        }
        if (allowWholeDouble && data.IsDouble)
        {
            double d = (double)data;
            if (d != Math.Floor(d) || d < long.MinValue || d >= 9.2233720368547758e18) { return false; }
            value = (long)d;
            return true;
        }
        if (allowString && data.IsString)
        {
            return long.TryParse(((string)data).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
        if (allowBool && data.IsBoolean)
        {
            value = (bool)data ? 1L : 0L;
            return true;
        }
        return false;
    }

    /// <summary>
    /// A JSON number; with allowString a string holding a number.
    /// </summary>
    public static bool TryGetFloatValue(this JsonData data, out float value, bool allowString)
    {
        double doubleValue;
        bool found = data.TryGetDoubleValue(out doubleValue, allowString);
        value = found ? (float)doubleValue : 0f;
        return found;
    }

    /// <summary>
    /// A JSON number; with allowString a string holding a number.
    /// </summary>
    public static bool TryGetDoubleValue(this JsonData data, out double value, bool allowString)
    {
        value = 0.0;
        if (data == null) { return false; }

        if (data.IsDouble)
        {
            value = (double)data;
            return true;
        }
        if (data.IsInt || data.IsLong)
        {
            value = (long)data;
            return true;
        }
        if (allowString && data.IsString)
        {
            return double.TryParse(((string)data).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
        return false;
    }

    /// <summary>
    /// A JSON string; with allowNonString a number or bool as its JSON text.
    /// </summary>
    public static bool TryGetStringValue(this JsonData data, out string value, bool allowNonString)
    {
        value = null;
        if (data == null) { return false; }

        if (data.IsString)
        {
            value = (string)data;
            return true;
        }
        if (allowNonString && (data.IsInt || data.IsLong || data.IsDouble || data.IsBoolean))
        {
            value = data.ToJson();
            return true;
        }
        return false;
    }

    #endregion

    #region Whole data

    /// <summary>
    /// An independent copy of the data (null for null).
    /// </summary>
    public static JsonData DeepCopyJson(this JsonData data)
    {
        if (data == null) { return null; }

        switch (data.GetJsonType())
        {
            case JsonType.Object:
            {
                JsonData copy = new JsonData();
                copy.SetJsonType(JsonType.Object);
                foreach (string key in data.Keys)
                {
                    copy[key] = data[key].DeepCopyJson();
                }
                return copy;
            }
            case JsonType.Array:
            {
                JsonData copy = new JsonData();
                copy.SetJsonType(JsonType.Array);
                for (int i = 0; i < data.Count; i++)
                {
                    copy.Add(data[i].DeepCopyJson());
                }
                return copy;
            }
            case JsonType.String: return new JsonData((string)data);
            case JsonType.Int: return new JsonData((int)data);
            case JsonType.Long: return new JsonData((long)data);
            case JsonType.Double: return new JsonData((double)data);
            case JsonType.Boolean: return new JsonData((bool)data);
            default: return new JsonData();
        }
    }

    /// <summary>
    /// A new object holding the keys of both; on a key in both the other's value wins, except
    /// that two objects are merged the same way. When either side is not an object the other's
    /// data wins whole; a null side yields a copy of the other.
    /// </summary>
    public static JsonData MergeJsonObjects(this JsonData data, JsonData other)
    {
        if (other == null) { return data.DeepCopyJson(); }
        if (data == null || !data.IsObject || !other.IsObject) { return other.DeepCopyJson(); }

        JsonData merged = data.DeepCopyJson();
        foreach (string key in other.Keys)
        {
            JsonData mine = merged.TryGet(key);
            JsonData theirs = other[key];
            merged[key] = (mine != null && theirs != null && mine.IsObject && theirs.IsObject)
                ? mine.MergeJsonObjects(theirs)
                : theirs.DeepCopyJson();
        }
        return merged;
    }

    /// <summary>
    /// The data as JSON text, indented when prettyPrint is set; with unescapeUnicode the non-ASCII
    /// characters (which the writer escapes as \uXXXX) are written as themselves.
    /// </summary>
    public static string ToJson(this JsonData data, bool prettyPrint, bool unescapeUnicode)
    {
        if (data == null) { return "null"; }

        JsonWriter writer = new JsonWriter();
        writer.PrettyPrint = prettyPrint;
        data.ToJson(writer);
        string json = writer.ToString();

        return unescapeUnicode ? UnescapeNonAscii(json) : json;
    }

    private static string UnescapeNonAscii(string json)
    {
        StringBuilder sb = new StringBuilder(json.Length);
        int i = 0;
        while (i < json.Length)
        {
            char c = json[i];
            if (c != '\\' || i + 1 >= json.Length)
            {
                sb.Append(c);
                i++;
                continue;
            }

            int code;
            if (json[i + 1] == 'u' && i + 6 <= json.Length
                && int.TryParse(json.Substring(i + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)
                && code >= 0x80)
            {
                sb.Append((char)code);
                i += 6;
                continue;
            }

            // Any other escape (including an escaped backslash) is kept as it is.
            sb.Append(c).Append(json[i + 1]);
            i += 2;
        }
        return sb.ToString();
    }

    #endregion
}
