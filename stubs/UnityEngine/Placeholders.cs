// Stand-in for a scene's serialized data: the blank placeholders that a scene whose art is blank holds in the empty
// serialized fields of its objects (engine-type fields; arrays, lists and strings empty, [Serializable] classes new,
// as the engine's serializer leaves them), and the blank asset Resources.Load gives for anything not a text file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const int MaxDepth = 5;

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t);

        static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !f.FieldType.IsSubclassOf(typeof(Delegate)) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        /// <summary>Fills the empty serialized fields of a scene object's game script (engine components are not touched).</summary>
        internal static void Fill(Component c)
        {
            if (!IsEngineType(c.GetType())) FillFields(c, c.gameObject, 0);
        }

        internal static void FillSerializable(object target) => FillFields(target, null, 0);

        static void FillFields(object target, GameObject owner, int depth)
        {
            foreach (var f in Engine.AllFields(target.GetType()).Where(f => !IsEngineType(f.DeclaringType) && IsSerialized(f)).ToList())
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value != null)
                {
                    if (depth < MaxDepth && IsSerializableClass(t)) FillFields(value, owner, depth + 1);
                    continue;
                }
                if (IsEngineType(t)) f.SetValue(target, Create(t, f.Name, owner));
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (depth < MaxDepth && IsSerializableClass(t))
                {
                    var instance = Activator.CreateInstance(t, true);
                    FillFields(instance, owner, depth + 1);
                    f.SetValue(target, instance);
                }
            }
        }

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(t) &&
            t.Assembly != typeof(object).Assembly && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        /// <summary>A scene placeholder: a child object named after the field, holding the component asked for.</summary>
        static Object Create(Type t, string name, GameObject owner)
        {
            if (owner == null || !(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))) return Asset(t, name);
            if (t.IsAbstract) return null;
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            if (t == typeof(GameObject)) return go;
            return typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
        }

        /// <summary>A blank asset of the asked type; a prefab is a GameObject that is not in the scene.</summary>
        internal static Object Asset(Type type, string name)
        {
            if (type == typeof(GameObject)) return new GameObject(name, true);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var go = new GameObject(name, true);
                return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
            if (type.IsAbstract) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
