using UnityEngine;

/// <summary>
/// Looks up components on named scene objects.
/// </summary>
public static class SceneObjectReference
{
    /// <summary>
    /// The component T on the active scene object of that name, or null when there is no such
    /// object or it has no T.
    /// </summary>
    public static T FindComponent<T>(string name) where T : class
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        GameObject gameObject = GameObject.Find(name);
        if (gameObject == null)
        {
            return null;
        }

        return gameObject.GetComponent<T>();
    }
}
