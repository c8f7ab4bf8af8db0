// Stand-in for the engine's AudioClip: an asset that keeps its interleaved float samples.
using System;

namespace UnityEngine;

public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

public partial class AudioClip : Object
{
    float[] data;
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => (float)samples / frequency;
    public AudioClipLoadType loadType { get; internal set; }
    public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
    /// <summary>
    /// preloadAudioData is always true in this stub, whereas in Unity it follows the clip's import
    /// setting and can be false.
    /// </summary>
    public bool preloadAudioData => true;
    internal override long RuntimeMemorySize => (long)samples * channels * 4;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
    {
        if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Clip length, channels and frequency must be greater than 0.");
        return new AudioClip
        {
            name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[(long)lengthSamples * channels],
            loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad
        };
    }

    public bool GetData(float[] data, int offsetSamples) => Copy(data, offsetSamples, false);
    public bool SetData(float[] data, int offsetSamples) => Copy(data, offsetSamples, true);
    bool Copy(float[] buffer, int offsetSamples, bool write)
    {
        if (buffer == null || offsetSamples < 0 || data == null) return false;
        for (long i = 0, j = (long)offsetSamples * channels; i < buffer.Length; i++, j++)
            if (write) data[j % data.Length] = buffer[i]; else buffer[i] = data[j % data.Length];
        return true;
    }
    public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
}
