using UnityEngine;

/// <summary>
/// Base of a ScriptableObject that exists once: _pInstance creates it on first access.
/// </summary>
public abstract class MirevexScriptableSingleton<T> : ScriptableObject where T : MirevexScriptableSingleton<T>
{
    private static T _instance;

    public static T _pInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = CreateInstance<T>();
                _instance.name = typeof(T).Name;
            }
            return _instance;
        }
    }
}
