using UnityEngine;

/// <summary>
/// Base of a scene component that exists once: the first instance to wake registers itself as
/// _pInstance; a later one logs an error and destroys itself. Subclasses that override Awake or
/// OnDestroy call the base method.
/// </summary>
public abstract class MirevexMonoSingleton<T> : MonoBehaviour where T : MirevexMonoSingleton<T>
{
    private static T _instance;

    public static T _pInstance
    {
        get { return _instance; }
    }

    protected virtual void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Debug.LogError("[MirevexMonoSingleton] A second " + typeof(T).Name + " woke on '" + name + "'; destroying it");
            Destroy(this);
            return;
        }

        _instance = (T)this;
    }

    /// <summary>
    /// Only the registered instance clears the static, so destroying a rejected duplicate leaves
    /// the first one in place.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }
}
