// Stand-in for the engine's AudioSource: playback state on the virtual clock (no sound device).
namespace UnityEngine;

public enum AudioRolloffMode { Logarithmic, Linear, Custom }

public partial class AudioSource : Behaviour
{
    AudioClip m_Clip;
    public AudioClip clip { get => m_Clip; set => m_Clip = value; }
    /// <summary>
    /// These are plain fields in this stub, so setting volume is not clamped to 0..1 as Unity's
    /// AudioSource property does.
    /// </summary>
    public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, spread;
    public bool loop, playOnAwake = true, mute, ignoreListenerPause;
    public int priority = 128;
    public AudioRolloffMode rolloffMode;
    public Audio.AudioMixerGroup outputAudioMixerGroup;

    bool playing, paused;
    float anchor, position, oneShotUntil = -1f;
    static float Now => Time.unscaledTime;

    float Advance()
    {
        if (!playing || paused || Now < anchor) return position;
        float len = m_Clip ? m_Clip.length : 0f, p = position + (Now - anchor) * pitch;
        if (loop && len > 0f) p = Mathf.Repeat(p, len);
        else if (p >= len || p < 0f) { playing = false; p = 0f; }
        anchor = Now;
        return position = p;
    }

    public bool isPlaying { get { Advance(); return playing && !paused || Now < oneShotUntil; } }
    public float time { get => Advance(); set { Advance(); position = value; anchor = Now; } }
    public int timeSamples { get => m_Clip ? (int)(time * m_Clip.frequency) : 0; set => time = m_Clip ? (float)value / m_Clip.frequency : 0f; }

    public void Play() => PlayDelayed(0f);
    public void PlayDelayed(float delay)
    {
        if (!m_Clip) return;
        playing = true; paused = false; position = 0f; anchor = Now + delay;
    }
    /// <summary>
    /// volumeScale is ignored in this stub, while Unity scales the one-shot's volume by it.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
    {
        if (clip && pitch > 0f) oneShotUntil = Mathf.Max(oneShotUntil, Now + clip.length / pitch);
    }
    public void Stop() { playing = paused = false; position = 0f; oneShotUntil = -1f; }
    public void Pause() { Advance(); paused = true; }
    public void UnPause() { if (paused) { paused = false; anchor = Now; } }

    void OnEnable() { if (playOnAwake && m_Clip) Play(); }
    void OnDisable() => Stop();
}
