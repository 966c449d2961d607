/*
 * Holds a named record whose property values are kept as text, read back as strings or parsed as
 * floats.
 */
using System.Collections.Generic;
using System.Globalization;

namespace DataBlueprints
{
	/// <summary>
	/// A named data record: property names mapped to their values as text.
	/// </summary>
	public class DataBlueprint
	{
		private readonly string _name;
		private readonly Dictionary<string, string> _properties;

		public DataBlueprint(string name, IDictionary<string, string> properties)
		{
			_name = name;
			// Copies the given properties, so later changes to the caller's dictionary don't reach
			// this record; null gives an empty one.
			_properties = properties != null ? new Dictionary<string, string>(properties) : new Dictionary<string, string>();
		}

		public string _pName
		{
			get { return _name; }
		}

		public bool TryGetString(string propertyName, out string value)
		{
			if (propertyName != null && _properties.TryGetValue(propertyName, out value))
			{
				return true;
			}

			value = null;
			return false;
		}

		public bool TryGetFloat(string propertyName, out float value)
		{
			string text;
			// With the invariant culture, "1.5" parses as 1.5 whatever the device locale; a
			// missing or unparsable value returns false with 0.
			if (TryGetString(propertyName, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return true;
			}

			value = 0f;
			return false;
		}
	}
}
