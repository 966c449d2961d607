// Plain stand-in for the Amplitude analytics SDK: each call writes one line to the log.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class Amplitude
{
    static Amplitude _instance;
    public static Amplitude Instance => _instance ?? (_instance = new Amplitude());

    static void Log(string text) => UnityEngine.Debug.Log("[Amplitude] " + text);

    static string Format(object value) => value is System.IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value == null ? "null" : value.ToString();

    static string Format(IEnumerable<KeyValuePair<string, object>> data)
    {
        if (data == null) return "{}";
        var sb = new StringBuilder("{");
        foreach (var kv in data)
        {
            if (sb.Length > 1) sb.Append(',');
            sb.Append(kv.Key).Append('=').Append(Format(kv.Value));
        }
        return sb.Append('}').ToString();
    }

    public void init(string apiKey) => Log("init " + apiKey);
    public void trackSessionEvents(bool enabled) => Log("trackSessionEvents " + Format(enabled));
    /// <summary>
    /// Unlike the Amplitude SDK, which queues each event and uploads it to Amplitude's servers,
    /// this stub keeps and sends nothing; the call only writes the log line.
    /// </summary>
    public void logEvent(string eventType, Dictionary<string, object> eventProperties) => Log("logEvent " + eventType + " " + Format(eventProperties));
    public void setUserProperty(string property, bool value) => Log("setUserProperty " + property + "=" + Format(value));
    public void setUserProperty(string property, float value) => Log("setUserProperty " + property + "=" + Format(value));
    public void setUserProperty(string property, int value) => Log("setUserProperty " + property + "=" + Format(value));
    public void setUserProperty(string property, string value) => Log("setUserProperty " + property + "=" + Format(value));
    public void unsetUserProperty(string property) => Log("unsetUserProperty " + property);
    public void clearUserProperties() => Log("clearUserProperties");
    public void setUserProperties(IDictionary<string, object> properties) => Log("setUserProperties " + Format(properties));
}
