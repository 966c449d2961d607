// Plain stand-in for the Unity engine's built-in components and assets (animation, particles, camera, canvas, renderers, colliders, sprites, materials).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public float normalizedTime { get; set; }
    }

    public class Animation : Behaviour
    {
        AnimationClip _clip;
        Dictionary<string, AnimationState> _states;
        int _statesOwnerId;
        string _current;
        bool _playing;
        float _startTime, _length;

        public AnimationClip clip { get => _clip ?? (_clip = new AnimationClip()); set => _clip = value; }

        public AnimationState this[string name]
        {
            get
            {
                if (_statesOwnerId != GetInstanceID()) { _states = new Dictionary<string, AnimationState>(); _statesOwnerId = GetInstanceID(); }
                if (!_states.TryGetValue(name, out var state)) _states[name] = state = new AnimationState { name = name };
                return state;
            }
        }

        // A play lasts the clip's length in game time; a placeholder clip (length 0) ends when the next frame starts.
        public bool isPlaying => _playing && Time.time <= _startTime + _length;
        public bool IsPlaying(string name) => isPlaying && _current == name;

        public bool Play() => Begin(clip.name ?? "", clip.length);
        /// <summary>
        /// This always returns true, even for a name that matches no clip, which then plays with
        /// length 0; Unity's Play returns false when there is no clip of that name to play.
        /// </summary>
        public bool Play(string animation) => Begin(animation, _clip != null && _clip.name == animation ? _clip.length : 0f);

        bool Begin(string name, float length)
        {
            _current = name; _length = length; _playing = true; _startTime = Time.time;
            this[name].normalizedTime = 0f;
            return true;
        }

        public void Stop() => _playing = false;
        public void Stop(string name) { if (_current == name) _playing = false; }

        public void Rewind()
        {
            if (_states != null && _statesOwnerId == GetInstanceID()) foreach (var s in _states.Values) s.normalizedTime = 0f;
            if (_playing) _startTime = Time.time;
        }

        public void Rewind(string name)
        {
            this[name].normalizedTime = 0f;
            if (_playing && _current == name) _startTime = Time.time;
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Sample applies the current animation state to the
        /// object at once.
        /// </summary>
        public void Sample() { }
    }

    public class Animator : Behaviour
    {
        readonly HashSet<string> _triggers = new HashSet<string>();
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();

        /// <summary>
        /// No state machine runs in this stub, so nothing consumes a trigger and only ResetTrigger
        /// clears it; in Unity a transition that uses the trigger resets it.
        /// </summary>
        public void SetTrigger(string name) => _triggers.Add(name);
        public void ResetTrigger(string name) => _triggers.Remove(name);
        public void SetInteger(string name, int value) => _ints[name] = value;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        // A trigger reads as a bool that is set until the animator (or ResetTrigger) consumes it, as in the engine.
        public bool GetBool(string name) => _triggers.Contains(name);
    }

    // Remembers what was asked of it (no sound is played): the clip's name, loop, volume, and whether Play was called since the last Stop.
    public class AudioSource : Behaviour
    {
        public string clipName { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        bool _playing;
        ParticleSystemSimulationSpace _simulationSpace;
        MinMaxGradient _startColor = new MinMaxGradient(Color.white);

        public bool isPlaying => _playing;
        public MainModule main => new MainModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var ps in Systems(withChildren)) ps._playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>
        /// The stop behaviour is ignored here and only the playing flag is cleared; in Unity
        /// StopEmittingAndClear also removes the particles already alive.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var ps in Systems(withChildren)) ps._playing = false; }

        IEnumerable<ParticleSystem> Systems(bool withChildren) =>
            withChildren && gameObject != null ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }

            public ParticleSystemSimulationSpace simulationSpace { get => _system._simulationSpace; set => _system._simulationSpace = value; }
            public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this(color, color) { }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }

            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main =>
            FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        // A pinhole camera looking down its transform's forward axis; fieldOfView is the vertical angle across the screen.
        float FocalPixels => (float)(Screen.height * 0.5 / Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z, f = FocalPixels;
            return new Vector3(Screen.width * 0.5f + p.x * f / z, Screen.height * 0.5f + p.y * f / z, p.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var (origin, direction) = ScreenRay(position);
            return new Ray(origin, direction);
        }

        internal (Vector3 origin, Vector3 direction) ScreenRay(Vector3 position)
        {
            float f = FocalPixels;
            var local = new Vector3((position.x - Screen.width * 0.5f) / f, (position.y - Screen.height * 0.5f) / f, 1f);
            return (transform.position, (transform.rotation * local).normalized);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        /// <summary>
        /// Does nothing in this stub; Unity's ForceUpdateCanvases runs the pending layout and
        /// canvas updates at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
    }

    public class Material : Object
    {
        readonly Dictionary<object, Color> _colors = new Dictionary<object, Color>();

        public Material() { }
        public Material(Material source)
        {
            // Only the name and the colours set through SetColor are copied here; Unity's copy
            // constructor also takes the source's shader and all its other properties.
            name = source.name;
            foreach (var pair in source._colors) _colors[pair.Key] = pair.Value;
        }

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => _colors[name] = value;
    }

    public class Renderer : Component
    {
        Material _material;
        MaterialPropertyBlock _propertyBlock;

        /// <summary>
        /// On first use this stub makes a new empty material; Unity's getter instead gives a copy
        /// of the renderer's shared material, made for this renderer alone.
        /// </summary>
        public Material material { get => _material ?? (_material = new Material()); set => _material = value; }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _propertyBlock = properties;
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            var s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        // The screen point's ray (straight into the screen when there is no camera) meets the rectangle's plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var (origin, direction) = cam == null ? (new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward) : cam.ScreenRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            var normal = rect.rotation * Vector3.forward;
            float denominator = Vector3.Dot(direction, normal);
            if (Math.Abs(denominator) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            var local = rect.InverseTransformPoint(origin + direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
