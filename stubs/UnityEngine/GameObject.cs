// Stand-in for UnityEngine.GameObject: a named object holding components, with an active flag and a Transform tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset, _keep;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            _isAsset = isAsset;
            // Every object here starts with a RectTransform as its first component, while a new
            // GameObject in Unity gets a plain Transform.
            var transform = new RectTransform { _gameObject = this };
            _components.Add(transform);
            Engine.Register(this);
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag is a plain string comparison; Unity
        /// rejects tags that are not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            Engine.OnActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        public T[] GetComponents<T>() => _components.Where(c => c is T && c).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => _components.Where(c => type.IsInstanceOfType(c) && c).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T found) return found;
            return default;
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform._children.ToList())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return g;
        }

        /// <summary>The active object with this name, or at this path of names ("Canvas/Button").</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var g in Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name == parts[0]))
            {
                var t = g.transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }
}
