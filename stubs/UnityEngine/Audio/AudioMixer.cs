// Stand-in for the engine's AudioMixer and AudioMixerGroup: named assets; a mixer keeps its exposed float parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio;

public partial class AudioMixer : Object
{
    readonly Dictionary<string, float> values = new();
    public bool SetFloat(string name, float value) { values[name] = value; return true; }
    public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
}

public partial class AudioMixerGroup : Object
{
    public AudioMixer audioMixer { get; set; }
}
