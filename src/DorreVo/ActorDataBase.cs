using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DorreVo
{
	/// <summary>
	/// Base of every actor's data component, and the actor factory: CreateActor makes an actor from
	/// its prefab (Resources) and ReturnActor puts it back in a pool per prefab, deactivated, so the
	/// next CreateActor of that prefab reuses it.
	/// </summary>
	public class ActorDataBase : MonoBehaviour
	{
		private const string DEBUG_LOG_PREFIX = "ActorDataBase - ";

		/// <summary>
		/// Prefabs already loaded, by name; a prefab whose asset holds no actor is completed in code
		/// once (see BuildActorPrefab) and kept here.
		/// </summary>
		private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

		/// <summary>
		/// Returned actors waiting for reuse, by prefab name.
		/// </summary>
		private static readonly Dictionary<string, List<ActorLogicBase>> _pool = new Dictionary<string, List<ActorLogicBase>>();

		private string _prefabName;

		/// <summary>
		/// Creates (or reuses) an actor of this prefab at the position, active and initialised.
		/// Returns null when the prefab cannot make an actor.
		/// </summary>
		public static ActorLogicBase CreateActor(string prefabName, Vector3 position)
		{
			ActorLogicBase actor = TakeFromPool(prefabName);

			if (actor == null)
			{
				GameObject prefab = GetPrefab(prefabName);
				if (prefab == null)
				{
					Debug.LogError(DEBUG_LOG_PREFIX + "no actor prefab " + prefabName);
					return null;
				}

				GameObject go = Instantiate(prefab);
				go.name = prefabName;
				actor = go.GetComponent<ActorLogicBase>();

				ActorDataBase data = go.GetComponent<ActorDataBase>();
				if (data == null)
				{
					data = go.AddComponent<ActorDataBase>();
				}
				data._prefabName = prefabName;
			}

			actor.transform.position = position;
			actor.transform.rotation = Quaternion.identity;

			// Prefabs are kept inactive, so Awake runs here, after the actor has been placed.
			if (actor.gameObject.activeSelf == false)
			{
				actor.gameObject.SetActive(true);
			}

			actor.InitialiseActor();

			return actor;
		}

		/// <summary>
		/// Takes the actor out of play: deactivated and kept for the next CreateActor of its prefab.
		/// An actor made without CreateActor has no pool and is destroyed.
		/// </summary>
		public static void ReturnActor(ActorLogicBase actor)
		{
			if (actor == null)
			{
				return;
			}

			ActorDataBase data = actor.GetComponent<ActorDataBase>();
			if (data == null || string.IsNullOrEmpty(data._prefabName))
			{
				Destroy(actor.gameObject);
				return;
			}

			if (_pool.TryGetValue(data._prefabName, out List<ActorLogicBase> list) == false)
			{
				list = new List<ActorLogicBase>();
				_pool[data._prefabName] = list;
			}

			if (list.Contains(actor) == false)
			{
				list.Add(actor);
			}

			actor.gameObject.SetActive(false);
		}

		private static ActorLogicBase TakeFromPool(string prefabName)
		{
			if (_pool.TryGetValue(prefabName, out List<ActorLogicBase> list) == false)
			{
				return null;
			}

			// Pooled actors destroyed since (a scene change) are dropped.
			list.RemoveAll(a => a == null);

			if (list.Count == 0)
			{
				return null;
			}

			ActorLogicBase actor = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return actor;
		}

		protected virtual void Awake()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		#region Prefabs

		private static GameObject GetPrefab(string prefabName)
		{
			if (_prefabs.TryGetValue(prefabName, out GameObject cached) && cached != null)
			{
				return cached;
			}

			GameObject prefab = Resources.Load<GameObject>(prefabName);
			if (prefab == null)
			{
				return null;
			}

			// Kept inactive so that its own scripts never wake; clones are activated by CreateActor.
			prefab.SetActive(false);

			if (prefab.GetComponent<ActorLogicBase>() == null && BuildActorPrefab(prefab, prefabName) == false)
			{
				return null;
			}

			_prefabs[prefabName] = prefab;
			return prefab;
		}

		/// <summary>
		/// A prefab asset without the actor's scripts (its art is blank here) gets them by the kind
		/// of actor its name tells: the hero, a field creature, a nomball, a fruit or boss, a chest.
		/// </summary>
		private static bool BuildActorPrefab(GameObject prefab, string prefabName)
		{
			string name = prefabName.ToLowerInvariant();
			Type[] parts;

			if (name.StartsWith("omnom"))
			{
				parts = new[] { typeof(ActorDataOmNom), typeof(ActorVisualOmNom), typeof(MovementSystemOmNom), typeof(ActorLogicOmNom), typeof(BoxCollider) };
			}
			else if (name.StartsWith("nomball"))
			{
				parts = new[] { typeof(ActorDataNomball), typeof(ActorVisualNomball), typeof(MovementSystemBase), typeof(ActorLogicNomball), typeof(BoxCollider) };
			}
			else if (name.StartsWith("monster") || name.StartsWith("nommie"))
			{
				parts = new[] { typeof(ActorDataMonster), typeof(ActorVisualMonster), typeof(MovementSystemBase), typeof(ActorLogicMonster), typeof(BoxCollider) };
			}
			else if (name.StartsWith("enemy") || name.StartsWith("fruit") || name.StartsWith("boss"))
			{
				parts = new[] { typeof(ActorDataEnemy), typeof(ActorVisualEnemy), typeof(MovementSystemEnemy), typeof(ActorLogicEnemy), typeof(BoxCollider) };
			}
			else if (name.Contains("chest"))
			{
				parts = new[] { typeof(ActorDataBase), typeof(ActorVisualChest), typeof(MoveChestSpawn), typeof(ActorLogicChest), typeof(BoxCollider) };
			}
			else
			{
				return false;
			}

			foreach (Type part in parts)
			{
				if (prefab.GetComponent(part) == null)
				{
					Component c = prefab.AddComponent(part);
					FillBlankArt(c, prefab.transform);
				}
			}

			// The hero's idle and entertain animation ids: the moves BehaveInteractOmNom knows (0 to 3).
			ActorDataOmNom omNom = prefab.GetComponent<ActorDataOmNom>();
			if (omNom != null)
			{
				FieldInfo[] ids = { typeof(ActorDataOmNom).GetField("_entertainIds", BindingFlags.Instance | BindingFlags.NonPublic), typeof(ActorDataOmNom).GetField("_miscIds", BindingFlags.Instance | BindingFlags.NonPublic) };
				foreach (FieldInfo f in ids)
				{
					f.SetValue(omNom, new[] { 0, 1, 2, 3 });
				}
			}

			return true;
		}

		/// <summary>
		/// The prefab's serialized links to its art (models, animators, particles) point at blank
		/// child objects, as the prefab's blank art would hold them.
		/// </summary>
		private static void FillBlankArt(Component c, Transform root)
		{
			if (c is MonoBehaviour == false)
			{
				return;
			}

			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (f.IsPublic == false && f.IsDefined(typeof(SerializeField), false) == false))
					{
						continue;
					}

					Type ft = f.FieldType;
					object value = f.GetValue(c);

					if (IsArtType(ft))
					{
						if (value == null)
						{
							f.SetValue(c, MakeArt(ft, f.Name, root));
						}
					}
					else if (ft.IsArray && IsArtType(ft.GetElementType()))
					{
						Array array = value as Array;
						if (array == null)
						{
							f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
							continue;
						}
						for (int i = 0; i < array.Length; i++)
						{
							if (array.GetValue(i) == null)
							{
								array.SetValue(MakeArt(ft.GetElementType(), f.Name + i, root), i);
							}
						}
					}
					else if (value == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(c, Activator.CreateInstance(ft));
					}
				}
			}
		}

		private static bool IsArtType(Type t)
		{
			return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Component).Assembly && t.IsAbstract == false);
		}

		private static UnityEngine.Object MakeArt(Type t, string name, Transform root)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(root, false);

			if (t == typeof(GameObject))
			{
				return go;
			}

			if (typeof(Transform).IsAssignableFrom(t))
			{
				return go.transform;
			}

			return go.AddComponent(t);
		}

		#endregion
	}
}
