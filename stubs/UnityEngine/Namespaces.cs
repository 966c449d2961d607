// Stand-ins for engine namespaces that the game imports without naming a type from them; a namespace of a
// referenced assembly exists only through a type, so each holds one internal marker.
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.Purchasing { internal static class NamespaceMarker { } }
namespace UnityStandardAssets.ImageEffects { internal static class NamespaceMarker { } }

namespace UnityEngine.Audio
{
    using System.Collections.Generic;

    /// <summary>Remembers the exposed parameters set on it (no sound is played).</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
