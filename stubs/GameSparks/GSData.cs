// Plain stand-in for the GameSparks SDK's GSData: a string-keyed data object that writes itself as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameSparks.Core
{
    public class GSData
    {
        readonly IDictionary<string, object> _data;

        public GSData() : this(new Dictionary<string, object>()) { }
        public GSData(IDictionary<string, object> data) { _data = data ?? new Dictionary<string, object>(); }

        public IDictionary<string, object> BaseData => _data;

        public string JSON
        {
            get
            {
                var sb = new StringBuilder();
                Write(sb, _data);
                return sb.ToString();
            }
        }

        public GSData GetGSData(string key)
        {
            object value;
            if (!_data.TryGetValue(key, out value)) return null;
            if (value is GSData g) return g;
            if (value is IDictionary<string, object> d) return new GSData(d);
            return null;
        }

        public override string ToString() => JSON;

        static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                case null: sb.Append("null"); break;
                case GSData g: Write(sb, g._data); break;
                case string s: WriteString(sb, s); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case IDictionary<string, object> d:
                    sb.Append('{');
                    bool first = true;
                    foreach (var kv in d)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(sb, kv.Key);
                        sb.Append(':');
                        Write(sb, kv.Value);
                    }
                    sb.Append('}');
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (var item in list)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                case IFormattable f: sb.Append(f.ToString(null, CultureInfo.InvariantCulture)); break;
                default: WriteString(sb, value.ToString()); break;
            }
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
