// Stand-in for the game's Sound: clips played as positioned one-shots or as a fading loop on a source.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Sound
{
    public AudioClip[] Sounds = new AudioClip[0];
    public AudioSource Source;
    public AudioManager.AudioType Type;
    public float Volume = 0.5f, VolumeRandom, Pitch = 1f, PitchRandom, SpatialBlend = 1f;
    float loopVolume, loopRange;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public AudioSource Play(Vector3 position, float volumeMultiplier = 1f, float falloffMultiplier = 1f, float offscreenVolumeMultiplier = 1f, float offscreenFalloffMultiplier = 1f)
    {
        if (Sounds == null || Sounds.Length == 0) return null;
        AudioClip clip = Sounds[Random.Range(0, Sounds.Length)];
        if (!clip) return null;
        AudioManager manager = AudioManager.instance;
        GameObject go;
        if (manager && manager.AudioDefault) go = Object.Instantiate(manager.AudioDefault, position, Quaternion.identity);
        else { go = new GameObject("Sound"); go.transform.position = position; go.AddComponent<AudioSource>(); }
        AudioSource source = go.GetComponent<AudioSource>();
        source.clip = clip;
        source.loop = false;
        source.pitch = Pitch + Random.Range(-PitchRandom, PitchRandom);
        source.volume = Mathf.Clamp01((Volume + Random.Range(-VolumeRandom, VolumeRandom)) * volumeMultiplier);
        source.spatialBlend = SpatialBlend;
        source.maxDistance *= falloffMultiplier;
        if (manager) source.outputAudioMixerGroup = manager.Group(Type);
        AudioLowPassLogic lowPass = go.GetComponent<AudioLowPassLogic>();
        if (lowPass) lowPass.Volume = source.volume;
        source.Play();
        Object.Destroy(go, clip.length / Mathf.Max(Mathf.Abs(source.pitch), 0.01f));
        return source;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayLoop(bool playing, float fadeInSpeed = 1f, float fadeOutSpeed = 1f, float pitchMultiplier = 1f, float falloffMultiplier = 1f)
    {
        if (!Source) return;
        if (playing)
        {
            if (!Source.isPlaying)
            {
                if (Sounds == null || Sounds.Length == 0) return;
                Source.clip = Sounds[Random.Range(0, Sounds.Length)];
                Source.loop = true;
                Source.spatialBlend = SpatialBlend;
                Source.pitch = (Pitch + Random.Range(-PitchRandom, PitchRandom)) * pitchMultiplier;
                if (AudioManager.instance) Source.outputAudioMixerGroup = AudioManager.instance.Group(Type);
                loopVolume = 0f;
                Source.volume = 0f;
                if (loopRange <= 0f) loopRange = Source.maxDistance;
                Source.Play();
            }
            Source.maxDistance = loopRange * falloffMultiplier;
            loopVolume = Mathf.MoveTowards(loopVolume, 1f, fadeInSpeed * Time.deltaTime);
        }
        else
        {
            if (!Source.isPlaying) return;
            loopVolume = Mathf.MoveTowards(loopVolume, 0f, fadeOutSpeed * Time.deltaTime);
            if (loopVolume <= 0f) Source.Stop();
        }
        Source.volume = Volume * loopVolume;
    }
}
