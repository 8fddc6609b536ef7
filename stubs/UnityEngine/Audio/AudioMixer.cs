// Stand-in for the Unity engine (UnityEngine.Audio): a mixer keeps the exposed floats set on it and its groups.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        internal readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (groups.Count == 0) groups.Add(new AudioMixerGroup { name = "Master", audioMixer = this });
            // The mixer asset is not here: the group a caller names (a music track's group) is taken to be in it.
            if (!string.IsNullOrEmpty(subPath) && !groups.Any(g => g.name.Contains(subPath))) groups.Add(new AudioMixerGroup { name = "Master/" + subPath, audioMixer = this });
            return groups.Where(g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixer audioMixer;
    }
}
