using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of often-made objects (UI reward icons, spell and death effects), one per ePooledObjects.
/// Objects handed out are active; given back they are deactivated and kept under the pool. Effects
/// nobody gives back return by themselves after a while. Made on first use when the scene has none.
/// </summary>
public class ObjectPoolProject : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "ObjectPoolProject - ";
	private const string NAME_GAME_OBJECT = "ObjectPoolProject";

	/// <summary>
	/// Seconds an effect stays out before it is taken back.
	/// </summary>
	private const float TIME_FX_LIFE = 2.0f;

	private static ObjectPoolProject _instance;

	/// <summary>
	/// The prefab of each pool, by (int)ePooledObjects; a missing one is made in code.
	/// </summary>
	[SerializeField]
	private GameObject[] _prefabs = new GameObject[0];

	private GameObject[] _templates;
	private List<GameObject>[] _free;
	private List<GameObject>[] _active;
	private Dictionary<GameObject, float> _timeOut;

	public static ObjectPoolProject _pInstance
	{
		get { return _instance; }
	}

	/// <summary>
	/// An object of that pool, active, under the parent when one is given.
	/// </summary>
	public static GameObject GetObjectFromPool(ePooledObjects type, Transform parent = null)
	{
		ObjectPoolProject pool = GetOrCreateInstance();
		if (pool == null || IsValid(type) == false)
		{
			Debug.LogError(DEBUG_LOG_PREFIX + "no pool " + type);
			return null;
		}

		return pool.Take(type, parent);
	}

	/// <summary>
	/// Gives the object back to its pool (an object no pool holds is destroyed).
	/// </summary>
	public static void ReturnObjectToPool(ePooledObjects type, GameObject obj)
	{
		if (obj == null)
		{
			return;
		}

		if (_instance == null || IsValid(type) == false)
		{
			Destroy(obj);
			return;
		}

		_instance.Give(type, obj);
	}

	public static int GetActiveObjectCount(ePooledObjects type)
	{
		if (_instance == null || IsValid(type) == false)
		{
			return 0;
		}

		List<GameObject> active = _instance._active[(int)type];
		active.RemoveAll(o => o == null);
		return active.Count;
	}

	private static bool IsValid(ePooledObjects type)
	{
		return type >= 0 && type < ePooledObjects.NUM_POOLS;
	}

	private static ObjectPoolProject GetOrCreateInstance()
	{
		if (_instance == null)
		{
			GameObject go = new GameObject(NAME_GAME_OBJECT);
			go.AddComponent<ObjectPoolProject>();
		}
		return _instance;
	}

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		SetUpPools();
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void SetUpPools()
	{
		if (_free != null)
		{
			return;
		}

		int num = (int)ePooledObjects.NUM_POOLS;
		_templates = new GameObject[num];
		_free = new List<GameObject>[num];
		_active = new List<GameObject>[num];
		_timeOut = new Dictionary<GameObject, float>();

		for (int i = 0; i < num; i++)
		{
			_free[i] = new List<GameObject>();
			_active[i] = new List<GameObject>();
		}
	}

	private void Update()
	{
		if (_timeOut == null || _timeOut.Count == 0)
		{
			return;
		}

		List<GameObject> expired = null;
		foreach (KeyValuePair<GameObject, float> pair in _timeOut)
		{
			if (pair.Key == null || pair.Value <= Time.time)
			{
				if (expired == null)
				{
					expired = new List<GameObject>();
				}
				expired.Add(pair.Key);
			}
		}

		if (expired == null)
		{
			return;
		}

		for (int i = 0; i < expired.Count; i++)
		{
			_timeOut.Remove(expired[i]);
			if (expired[i] == null)
			{
				continue;
			}

			for (int p = 0; p < _active.Length; p++)
			{
				if (_active[p].Contains(expired[i]))
				{
					Give((ePooledObjects)p, expired[i]);
					break;
				}
			}
		}
	}

	private GameObject Take(ePooledObjects type, Transform parent)
	{
		SetUpPools();

		int index = (int)type;
		List<GameObject> free = _free[index];
		free.RemoveAll(o => o == null);

		GameObject obj;
		if (free.Count > 0)
		{
			obj = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
		}
		else
		{
			obj = Instantiate(GetTemplate(type), transform);
			obj.name = type.ToString();
		}

		if (parent != null)
		{
			obj.transform.SetParent(parent, false);
		}

		obj.SetActive(true);
		_active[index].Add(obj);

		if (IsTimedEffect(type))
		{
			_timeOut[obj] = Time.time + TIME_FX_LIFE;
			ParticleSystem fx = obj.GetComponent<ParticleSystem>();
			if (fx != null)
			{
				fx.Play();
			}
		}

		return obj;
	}

	private void Give(ePooledObjects type, GameObject obj)
	{
		SetUpPools();

		int index = (int)type;
		_active[index].Remove(obj);
		_timeOut.Remove(obj);

		ParticleSystem fx = obj.GetComponent<ParticleSystem>();
		if (fx != null)
		{
			fx.Stop();
		}

		obj.SetActive(false);
		obj.transform.SetParent(transform, false);

		if (_free[index].Contains(obj) == false)
		{
			_free[index].Add(obj);
		}
	}

	/// <summary>
	/// Effects live a set time; UI icons and the spell effects their users give back are not timed.
	/// </summary>
	private static bool IsTimedEffect(ePooledObjects type)
	{
		switch (type)
		{
			case ePooledObjects.UI_CLAIM_REWARD:
			case ePooledObjects.NOMMIE_RECALL_FX:
			case ePooledObjects.FRUIT_DEATH_FX:
			case ePooledObjects.FRUIT_SPLAT_FX:
				return true;
		}
		return false;
	}

	/// <summary>
	/// The pool's prefab, or, when the scene gives none, an inactive object made here with what its
	/// users need: a reward icon that flies itself (AchievementReward), or a particle effect.
	/// </summary>
	private GameObject GetTemplate(ePooledObjects type)
	{
		int index = (int)type;

		if (_prefabs != null && index < _prefabs.Length && _prefabs[index] != null)
		{
			return _prefabs[index];
		}

		if (_templates[index] != null)
		{
			return _templates[index];
		}

		GameObject template = new GameObject(type.ToString());
		template.SetActive(false);
		template.transform.SetParent(transform, false);

		switch (type)
		{
			case ePooledObjects.UI_COIN:
			case ePooledObjects.UI_GEM:
			case ePooledObjects.UI_DUST:
				template.AddComponent<UnityEngine.UI.Image>();
				template.AddComponent<AchievementReward>();
				break;

			default:
				template.AddComponent<ParticleSystem>();
				break;
		}

		_templates[index] = template;
		return template;
	}
}
