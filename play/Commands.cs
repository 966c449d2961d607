// The device's input, as the start reads it from standard input, one command a line:
//   wait S | click NAME | send NAME Method [arg] | drag FROM TO | tap NAME [X Y] | press NAME | release NAME | pause | resume | show [NAME]
//   | debug MENU [LABEL ...] | quit        (NAME#N: the N-th active object of that name)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    public static class Commands
    {
        /// <summary>Carries out one command line and returns what it prints.</summary>
        public static string Execute(string line)
        {
            var words = System.Text.RegularExpressions.Regex.Matches(line.Trim(), "\"([^\"]*)\"|(\\S+)")
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            if (words.Length == 0 || words[0].StartsWith("#")) return "";
            try
            {
                switch (words[0])
                {
                    case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); return "";
                    case "click": return Click(Find(words[1]));
                    case "send": return Send(FindAny(words[1]), words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
                    case "drag": return Drag(Find(words[1]), Find(words[2]));
                    case "tap": return Tap(Find(words[1]), words.Length > 3 ? new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)) : Vector2.zero);
                    case "press": Deliver<IPointerDownHandler>(Find(words[1]), h => h.OnPointerDown(new PointerEventData(null))); return "";
                    case "release": Deliver<IPointerUpHandler>(Find(words[1]), h => h.OnPointerUp(new PointerEventData(null))); return "";
                    case "pause": Engine.SendApplicationPause(true); return "";
                    case "resume": Engine.SendApplicationPause(false); return "";
                    case "show": return Show(words.Length > 1 ? Find(words[1]) : null);
                    case "debug": return PressDebugButtons(words[1], words.Skip(2));
                    case "quit": Engine.Quit(); return "";
                    default: return "unknown command: " + words[0] + "\n";
                }
            }
            catch (ObjectNotFound e) { return "no active object " + e.Message + "\n"; }
            catch (IndexOutOfRangeException) { return "missing argument: " + line + "\n"; }
            catch (FormatException) { return "not a number: " + line + "\n"; }
        }

        class ObjectNotFound : Exception { public ObjectNotFound(string name) : base(name) { } }

        /// <summary>The active object of that name (or path), in the order of the scene; NAME#N is the N-th active object of that name.</summary>
        public static GameObject Find(string name)
        {
            var nth = System.Text.RegularExpressions.Regex.Match(name, "^(.+)#([0-9]+)$");
            var active = Engine.Objects.Where(g => g.transform.parent == null).SelectMany(Tree);
            return (nth.Success ? active.Where(g => g.name == nth.Groups[1].Value).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1)
                : GameObject.Find(name) ?? active.FirstOrDefault(g => g.name == name)) ?? throw new ObjectNotFound(name);
        }

        /// <summary>The active object of that name, else an inactive one: a scene's button may name a hidden popup.</summary>
        static GameObject FindAny(string name)
        {
            try { return Find(name); }
            catch (ObjectNotFound) { return Engine.Objects.FirstOrDefault(g => g && g.name == name) ?? throw new ObjectNotFound(name); }
        }

        static IEnumerable<GameObject> Tree(GameObject g) =>
            g.activeInHierarchy ? new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject))) : Enumerable.Empty<GameObject>();

        static string Click(GameObject go)
        {
            var button = go.GetComponent<Button>();
            if (button == null) return go.name + " has no button\n";
            if (!button.interactable) return go.name + " is not interactable\n";
            try { button.onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            return "";
        }

        /// <summary>Calls the public method on the object's components, as a scene's button that names the method would.</summary>
        static string Send(GameObject go, string method, string arg)
        {
            int calls = 0;
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                int given = arg == null ? 0 : 1;
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length >= given && x.GetParameters().Skip(given).All(p => p.IsOptional));
                if (m == null) continue;
                // Optional parameters after the argument take their defaults, as a scene's button calling the method would.
                var args = m.GetParameters().Select((p, i) => i < given ? Convert(arg, p.ParameterType) : p.DefaultValue).ToArray();
                try { m.Invoke(c, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                calls++;
            }
            return calls == 0 ? go.name + " has no public method " + method + "\n" : "";
        }

        static object Convert(string arg, Type type)
        {
            if (type == typeof(string)) return arg;
            if (type.IsEnum) return Enum.Parse(type, arg, true);
            if (type == typeof(bool)) return bool.Parse(arg);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(double.Parse(arg, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            var go = FindAny(arg);
            return type == typeof(GameObject) ? go : (object)go.GetComponent(type);
        }

        static string Drag(GameObject from, GameObject to)
        {
            var data = new PointerEventData(null) { position = new Vector2(0, 0), pressPosition = new Vector2(0, 0) };
            Deliver<IPointerDownHandler>(from, h => h.OnPointerDown(data));
            Deliver<IBeginDragHandler>(from, h => h.OnBeginDrag(data));
            Engine.Step();
            Deliver<IDragHandler>(from, h => h.OnDrag(data));
            Engine.Step();
            // Released over TO: it hears the pointer-up too (the trash can listens for it), before the drop and the drag's end.
            if (to != from) Deliver<IPointerUpHandler>(to, h => h.OnPointerUp(data));
            Deliver<IDropHandler>(to, h => h.OnDrop(data));
            Deliver<IEndDragHandler>(from, h => h.OnEndDrag(data));
            Deliver<IPointerUpHandler>(from, h => h.OnPointerUp(data));
            return "";
        }

        /// <summary>A tap on NAME, at that point of the screen (pixels from the bottom left; the corner when not given).</summary>
        static string Tap(GameObject go, Vector2 point)
        {
            var data = new PointerEventData(null) { position = point, pressPosition = point };
            Deliver<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            foreach (var mb in go.GetComponents<MonoBehaviour>()) Engine.SendMessage(mb, "OnMouseDown");
            Deliver<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Deliver<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            foreach (var mb in go.GetComponents<MonoBehaviour>()) Engine.SendMessage(mb, "OnMouseUpAsButton");
            return "";
        }

        /// <summary>Sends the event to the first object, from this one up through its parents, that handles it; a handler's exception is logged, as the engine does.</summary>
        static void Deliver<T>(GameObject go, Action<T> send)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<T>();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers)
                {
                    try { send(h); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return;
            }
        }

        /// <summary>
        /// Presses registered debug buttons as the framework's debug overlay does on a development build: opens the root
        /// menu, presses each labelled button in turn (a submenu's button opens it); with no label, lists the menu's buttons.
        /// </summary>
        static string PressDebugButtons(string menuName, IEnumerable<string> labels)
        {
            var menu = MirevexDebugMenuManager._pRootMenus.FirstOrDefault(m => m._pName == menuName);
            if (menu == null) return "no debug menu " + menuName + "\n";
            if (!labels.Any()) return menu._pName + ": " + string.Join(", ", menu._pButtons.Select(b => "\"" + b._pLabel + "\"")) + "\n";
            foreach (var label in labels)
            {
                var button = menu._pButtons.FirstOrDefault(b => b._pLabel == label);
                if (button == null) return menu._pName + " has no button " + label + "\n";
                try { menu = button.Press(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return "";
        }

        /// <summary>The active objects (under NAME, or the whole scene) with the text of each text element: the screen's replacement.</summary>
        static string Show(GameObject root)
        {
            var sb = new StringBuilder();
            var roots = root != null ? new[] { root } : Engine.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy).ToArray();
            sb.Append("== scene ").Append(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name).Append(" ==\n");
            var facade = ScreenFacade.Instance;
            if (facade != null && root == null)
            {
                sb.Append("screen: ").Append(facade._pBaseScreen != null ? facade._pBaseScreen.name : "(none)");
                foreach (var popup in facade._pPopups) sb.Append(" > ").Append(popup.name);
                sb.Append('\n');
            }
            foreach (var r in roots) Show(r, 0, sb);
            if (root == null && MirevexDebugMenuManager._pRootMenus.Count > 0)
                sb.Append("debug menus: ").Append(string.Join(", ", MirevexDebugMenuManager._pRootMenus.Select(m => m._pName + " (" + m._pButtons.Count + " buttons)"))).Append('\n');
            return sb.ToString();
        }

        static void Show(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            foreach (var text in go.GetComponents<TMP_Text>()) if (text.enabled) sb.Append(" \"").Append(text.text).Append('"');
            foreach (var image in go.GetComponents<RawImage>()) if (image.texture != null) sb.Append(" [image ").Append(image.texture.name).Append(']');
            foreach (var image in go.GetComponents<Image>()) if (image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) sb.Append(" [image ").Append(image.sprite.name).Append(']');
            foreach (var button in go.GetComponents<Button>()) sb.Append(button.interactable ? " [button]" : " [button, not interactable]");
            sb.Append('\n');
            foreach (Transform child in go.transform) Show(child.gameObject, depth + 1, sb);
        }
    }
}
