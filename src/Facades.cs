using UnityEngine;

/// <summary>
/// Finds a facade of the current scene by its type; the instance is looked up again once the cached one
/// has been destroyed (as on a scene load).
/// </summary>
public static class Facades<T> where T : Object
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType<T>();
			}

			return _instance;
		}
	}
}
