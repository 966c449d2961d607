using System;
using UnityEngine;

namespace PrinoLix
{
	/// <summary>
	/// One saved value: read from PlayerPrefs on first use (the default when the key is absent),
	/// written through on every set.
	/// </summary>
	public class PlayerPrefsValue<T>
	{
		private readonly string _key;
		private readonly Func<string, T> _getter;
		private readonly Action<string, T> _setter;
		private readonly T _defaultValue;

		private bool _isLoaded;
		private T _value;

		public PlayerPrefsValue(string key, Func<string, T> getter, Action<string, T> setter, T defaultValue)
		{
			_key = key;
			_getter = getter;
			_setter = setter;
			_defaultValue = defaultValue;
		}

		public T _pValue
		{
			get
			{
				if (!_isLoaded)
				{
					_value = PlayerPrefs.HasKey(_key) ? _getter(_key) : _defaultValue;
					_isLoaded = true;
				}
				return _value;
			}
			set
			{
				_value = value;
				_isLoaded = true;
				_setter(_key, value);
			}
		}
	}
}
