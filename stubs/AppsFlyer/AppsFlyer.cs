// Plain stand-in for the AppsFlyer attribution SDK: each call writes one line to the log.
using System.Collections.Generic;
using System.Text;

public class AppsFlyer
{
    static void Log(string text) => UnityEngine.Debug.Log("[AppsFlyer] " + text);

    public static void setAppsFlyerKey(string key) => Log("setAppsFlyerKey " + key);
    public static void setAppID(string appID) => Log("setAppID " + appID);
    public static void init(string devKey, string callbackObject) => Log("init " + devKey + " " + callbackObject);

    /// <summary>
    /// The SDK reports the event to AppsFlyer's servers; this stub sends nothing and logs a null
    /// eventValues as {}.
    /// </summary>
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var sb = new StringBuilder("{");
        if (eventValues != null)
            foreach (var kv in eventValues)
            {
                if (sb.Length > 1) sb.Append(',');
                sb.Append(kv.Key).Append('=').Append(kv.Value);
            }
        Log("trackRichEvent " + eventName + " " + sb.Append('}'));
    }
}

public class AFInAppEvents
{
    public const string CURRENCY = "af_currency";
    public const string REVENUE = "af_revenue";
}
