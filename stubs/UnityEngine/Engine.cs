// Stand-in for the Unity engine's player loop: it sends the MonoBehaviour messages (found by reflection, as the engine
// does), runs coroutines, Invoke, Destroy and scene loads, and steps frames at a fixed 1/30 s.
// The start (play/) and the tests drive it through Register, Step, Run, SendApplicationPause, Quit and Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Each Step moves game time on by exactly this much, however long the frame really took;
        /// in Unity deltaTime follows the measured length of each frame.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> _destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> _messageCache = new Dictionary<(Type, string), MethodInfo>();
        static List<Component> _loadingComponents;
        static string _pendingScene;
        static bool _inFrame, _endOfFrame;

        public static bool QuitRequested { get; internal set; }
        public static int ExceptionCount { get; private set; }
        public static IReadOnlyList<GameObject> Objects => _objects;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; }

        /********************************************************************************
            Driving the engine (the start and the tests)
        ********************************************************************************/

        /// <summary>Registers what a scene holds: the builder runs when the scene of that name is loaded.</summary>
        public static void RegisterScene(string sceneName, Action build) => _sceneBuilders[sceneName] = build;

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines and Invoke, LateUpdate, end of frame, Destroy, scene load.</summary>
        public static void Step()
        {
            LoadPendingScene();
            _inFrame = true;
            Time.Advance(FrameTime);
            foreach (var mb in LiveBehaviours().Where(b => !b._started && b.isActiveAndEnabled && b._awoken).ToList())
            {
                if (mb._started || !mb.isActiveAndEnabled) continue;
                mb._started = true;
                if (SendMessage(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, "Start");
            }
            // Here FixedUpdate runs once in each frame while the time scale is above zero; Unity
            // calls it zero or more times per frame on its own fixed timestep, 0.02 s by default.
            if (Time.timeScale > 0f) SendToEnabled("FixedUpdate");
            SendToEnabled("Update");
            RunInvokes();
            RunCoroutines(false);
            SendToEnabled("LateUpdate");
            RunCoroutines(true);
            _inFrame = false;
            RunDestroyQueue();
            LoadPendingScene();
        }

        /// <summary>Whether Run keeps pace with the wall clock, as a device does (the game also reads the clock).</summary>
        public static bool RealTime { get; set; } = true;

        /// <summary>Runs frames for that many seconds of game time, or until the game quits.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
                var ahead = TimeSpan.FromSeconds((i + 1) * FrameTime) - clock.Elapsed;
                if (RealTime && ahead > TimeSpan.Zero) System.Threading.Thread.Sleep(ahead);
            }
        }

        /// <summary>The phone sending the app to the back (true) or bringing it to the front (false).</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in LiveBehaviours().Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                SendMessage(mb, "OnApplicationPause", paused);
                SendMessage(mb, "OnApplicationFocus", !paused);
            }
        }

        /// <summary>Quits as the engine does: OnApplicationQuit to every live script, prefs saved.</summary>
        public static void Quit()
        {
            foreach (var mb in LiveBehaviours().Where(b => b.gameObject.activeInHierarchy).ToList()) SendMessage(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
            // No OnDisable or OnDestroy follows in this stub; a Unity player sends them as it
            // tears the scene down after quitting.
            QuitRequested = true;
        }

        /// <summary>A fresh engine: every object destroyed (OnDestroy sent), no scene, time at zero, prefs read again from this save folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            // An OnDestroy may make a new object (a lazy singleton asked for while tearing down): it goes too.
            for (int pass = 0; pass < 3 && SceneObjects().Any(); pass++)
                foreach (var root in SceneObjects().Where(g => g.transform._parent == null).ToList()) DestroyNow(root);
            _objects.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroyQueue.Clear(); _sceneBuilders.Clear();
            _loadingComponents = null; _pendingScene = null; _inFrame = false; QuitRequested = false; ExceptionCount = 0; RealTime = true;
            Time.Reset();
            SceneManagement.SceneManager.ResetEvents();
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Reload();
        }

        /********************************************************************************
            Objects and messages
        ********************************************************************************/

        internal static void Register(GameObject go) { if (!go._isAsset) _objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects() => _objects.Where(g => !g._destroyed);

        static IEnumerable<MonoBehaviour> LiveBehaviours() =>
            _objects.ToList().Where(g => !g._destroyed).SelectMany(g => g._components.ToList()).OfType<MonoBehaviour>().Where(b => !b._destroyed);

        internal static IEnumerable<Object> FindObjects(Type type) =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => type.IsInstanceOfType(g) ? new Object[] { g } : g.GetComponents(type));

        static void SendToEnabled(string message)
        {
            foreach (var mb in LiveBehaviours().Where(b => b._started && b.isActiveAndEnabled).ToList())
                if (mb.isActiveAndEnabled) SendMessage(mb, message);
        }

        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (_messageCache.TryGetValue((type, name), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
            return _messageCache[(type, name)] = found;
        }

        /// <summary>Calls the message method if the script has one; an exception is logged, as the engine does, and the loop goes on.</summary>
        public static object SendMessage(MonoBehaviour mb, string message, params object[] args)
        {
            var method = FindMessage(mb.GetType(), message, args.Length);
            return method == null ? null : Call(mb, method, args);
        }

        internal static object CallMethod(MonoBehaviour mb, string methodName, object[] args)
        {
            MethodInfo method = null;
            for (var t = mb.GetType(); method == null && t != null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null) { Debug.LogError("Trying to call method " + mb.GetType().Name + "." + methodName + " which does not exist"); return null; }
            return Call(mb, method, args);
        }

        static object Call(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            try { return method.Invoke(mb, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        internal static void LogException(Exception e)
        {
            ExceptionCount++;
            Debug.LogException(e);
        }

        /********************************************************************************
            Awake, OnEnable, OnDisable
        ********************************************************************************/

        internal static void OnComponentAdded(Component c)
        {
            if (_loadingComponents != null && !c.gameObject._isAsset) { _loadingComponents.Add(c); return; }
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (!mb._awoken) { mb._awoken = true; SendMessage(mb, "Awake"); }
            if (mb.enabled && !mb._onEnableSent && mb.gameObject.activeInHierarchy && !mb._destroyed) { mb._onEnableSent = true; SendMessage(mb, "OnEnable"); }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (!mb._onEnableSent) return;
            mb._onEnableSent = false;
            SendMessage(mb, "OnDisable");
        }

        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            if (_loadingComponents != null || go._isAsset) return;
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive) return;
            var behaviours = go.SelfAndDescendants(true).Where(g => g.activeInHierarchy == isActive)
                .SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours)
            {
                if (isActive) Activate(mb);
                else { Deactivate(mb); _coroutines.RemoveAll(c => c._owner == mb); }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || _loadingComponents != null || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Activate(mb); else Deactivate(mb);
        }

        /********************************************************************************
            Coroutines and Invoke
        ********************************************************************************/

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { _owner = owner, _root = routine, _methodName = methodName };
            co._stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co._done = true;
                return co;
            }
            _coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in _coroutines.Where(c => c._owner == owner && which(c)).ToList()) { co._done = true; _coroutines.Remove(co); }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            _endOfFrame = endOfFrame;
            foreach (var co in _coroutines.ToList())
                if (!co._done && co._owner && co.Ready(endOfFrame)) Resume(co);
            _coroutines.RemoveAll(c => c._done || !c._owner);
            _endOfFrame = false;
        }

        /// <summary>Moves the coroutine on until it yields something to wait for, or ends.</summary>
        static void Resume(Coroutine co)
        {
            co.ClearWait(_endOfFrame);
            while (co._stack.Count > 0)
            {
                var top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); more = false; co._stack.Clear(); }
                if (!more) { if (co._stack.Count > 0) co._stack.Pop(); continue; }
                var current = top.Current;
                switch (current)
                {
                    case IEnumerator nested: co._stack.Push(nested); continue;
                    case WaitForSeconds w: co._resumeAt = Time.time + w._seconds; return;
                    case WaitForSecondsRealtime w: co._resumeAtRealtime = Time.realtimeSinceStartup + w._seconds; return;
                    case WaitForEndOfFrame _: co._waitEndOfFrame = true; return;
                    case Coroutine other: co._waitFor = other; return;
                    case AsyncOperation op: co._waitOp = op; return;
                    default: return;
                }
            }
            co._done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            _invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + Mathf.Max(0f, time), repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            _invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            _invokes.Any(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var entry in _invokes.Where(i => i.time <= Time.time + 1e-4f).ToList())
            {
                if (!entry.owner) { _invokes.Remove(entry); continue; }
                if (entry.repeat > 0f) entry.time += entry.repeat; else _invokes.Remove(entry);
                CallMethod(entry.owner, entry.method, new object[0]);
            }
        }

        /********************************************************************************
            Destroy and DontDestroyOnLoad
        ********************************************************************************/

        internal static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted: destroy the GameObject instead."); return; }
            _destroyQueue.Add((obj, Time.time + t));
        }

        static void RunDestroyQueue()
        {
            foreach (var entry in _destroyQueue.Where(e => e.time <= Time.time + 1e-4f).ToList())
            {
                _destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go._components.ToList()) DestroyComponent(c);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
                go._destroyed = true;
                _objects.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
            _invokes.RemoveAll(i => !i.owner);
            _coroutines.RemoveAll(co => !co._owner);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb);
                if (mb._awoken) SendMessage(mb, "OnDestroy");
            }
            c._destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform;
            while (root._parent != null) root = root._parent;
            root.gameObject._keep = true;
        }

        /********************************************************************************
            Scenes
        ********************************************************************************/

        internal static void RequestScene(string sceneName)
        {
            if (!_sceneBuilders.ContainsKey(sceneName)) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings"); return; }
            _pendingScene = sceneName;
            // Outside a frame, the scene loads at once, before this call returns; Unity's
            // SceneManager.LoadScene never completes at once and finishes in the next frame.
            if (!_inFrame) LoadPendingScene();
        }

        static void LoadPendingScene()
        {
            if (_pendingScene == null) return;
            string sceneName = _pendingScene;
            _pendingScene = null;
            var previous = SceneManagement.SceneManager.GetActiveScene();
            foreach (var root in SceneObjects().Where(g => g.transform._parent == null && !g._keep).ToList()) DestroyNow(root);
            BuildScene(_sceneBuilders[sceneName]);
            SceneManagement.SceneManager.OnSceneLoaded(previous, sceneName);
        }

        /// <summary>Creates a scene's objects: Awake and OnEnable wait until the builder has set every reference, as in a loaded scene.</summary>
        static void BuildScene(Action build)
        {
            var created = _loadingComponents = new List<Component>();
            try { build(); }
            finally { _loadingComponents = null; }
            foreach (var c in created.ToList()) Placeholders.Fill(c);
            foreach (var mb in created.OfType<MonoBehaviour>())
                if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        /********************************************************************************
            Instantiate
        ********************************************************************************/

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace)
        {
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)CloneFields(original, new Dictionary<object, object>());
                copy._instanceId = new Object()._instanceId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            var clone = CloneTree(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) RemapFields(pair.Value, src.GetType(), map);
            if (parent != null) clone.transform.SetParent(parent, worldSpace);
            var behaviours = clone.SelfAndDescendants(true).SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
            if (_loadingComponents != null) _loadingComponents.AddRange(behaviours);
            else foreach (var mb in behaviours) if (mb.gameObject.activeInHierarchy) Activate(mb);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, false) { _activeSelf = source._activeSelf, tag = source.tag, layer = source.layer };
            map[source] = go;
            var t = go.transform; var st = source.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform srt && t is RectTransform rt)
            { rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta; }
            map[st] = t;
            foreach (var c in source._components.Skip(1))
            {
                var copy = (Component)CloneFields(c, map);
                copy._gameObject = go;
                copy._destroyed = false;
                copy._instanceId = new Object()._instanceId;
                if (copy is MonoBehaviour mb) { mb._awoken = mb._started = mb._onEnableSent = false; }
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform._parent = t;
                t._children.Add(childClone.transform);
            }
            return go;
        }

        static object CloneFields(object source, Dictionary<object, object> map)
        {
            // This makes the object without running any constructor or field initializer, then
            // copies every instance field into it, private and unserialized ones included; Unity's
            // Instantiate copies only serialized fields and leaves the rest at their initial
            // values.
            var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(source.GetType());
            foreach (var f in AllFields(source.GetType()))
            {
                var value = f.GetValue(source);
                if (value is Events.UnityEventBase ev) value = ev.Copy(map);
                f.SetValue(copy, value);
            }
            return copy;
        }

        static void RemapFields(object target, Type type, Dictionary<object, object> map)
        {
            foreach (var f in AllFields(type).Where(f => f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(Object)))
            {
                var value = f.GetValue(target);
                if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(target, mapped);
                else if (value is Events.UnityEventBase ev) f.SetValue(target, ev.Copy(map)); // the calls aimed at objects copied after it
                else if (value is Array array && IsCopied(array.GetType().GetElementType()))
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyElement(copy.GetValue(i), map), i);
                    f.SetValue(target, copy);
                }
                else if (value is IList list && value.GetType().IsGenericType && IsCopied(value.GetType().GetGenericArguments()[0]))
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var e in list) copy.Add(CopyElement(e, map));
                    f.SetValue(target, copy);
                }
            }
        }

        /// <summary>Elements a copy holds its own of: objects of the tree (remapped) and plain serializable objects (copied).</summary>
        static bool IsCopied(Type element) => typeof(Object).IsAssignableFrom(element) || Placeholders.IsSerializableClass(element);

        static object CopyElement(object element, Dictionary<object, object> map)
        {
            if (element is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (element == null || !Placeholders.IsSerializableClass(element.GetType())) return element;
            var copy = CloneFields(element, map);
            RemapFields(copy, element.GetType(), map);
            return copy;
        }

        internal static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }
}
