/*
 * Plays a looping positional ambience from every object carrying this component, using one clip
 * shared by all instances. The first Awake starts loading a WAV from the mod folder. Each frame,
 * Update starts or stops the loop based on settings, load state and game state, and fades volume
 * with listener distance. DisposeAssets releases the shared clip and permits a new load.
 */
namespace BribeZa.Audio;

using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

internal sealed class FortniteChestAmbient : MonoBehaviour
{
    private static AudioClip clip;
    private static bool loading, attempted;
    private AudioSource source;

    private void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = true;
        source.pitch = 1f;
        source.dopplerLevel = 0f;
        source.spatialBlend = 1f;
        source.volume = 0.75f;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.minDistance = 1f;
        source.maxDistance = 13f;
        // The load runs on the plugin object, so it continues even if this component is destroyed
        // first.
        if (!attempted) Plugin.Instance.StartCoroutine(Load());
    }

    private static IEnumerator Load()
    {
        attempted = loading = true;
        // The path becomes a file URI so UnityWebRequest can read it as a WAV; on failure clip
        // stays null and no instance plays until DisposeAssets allows another attempt.
        string path = Path.Combine(Plugin.Instance.ModDirectory, "models", "fortnite-chest", "ambient.wav");
        using UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri, AudioType.WAV);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            clip = DownloadHandlerAudioClip.GetContent(request);
            if (clip) clip.name = "VBR/FortniteChestAmbient";
        }
        else Plugin.Instance.Warn("Chest ambient loop could not load: " + request.error);
        loading = false;
    }

    private void Update()
    {
        bool wantsPlayback = !loading && clip && Plugin.Instance.Effects.Value &&
            Plugin.Instance.FortniteChestModel.Value && AudioManager.instance &&
            AudioManager.instance.SoundMasterGroup && GameDirector.instance &&
            GameDirector.instance.currentState == GameDirector.gameState.Main;
        if (!wantsPlayback) { if (source.isPlaying) source.Stop(); return; }

        AudioMixerGroup mixer = AudioManager.instance.SoundMasterGroup;
        if (source.outputAudioMixerGroup != mixer) source.outputAudioMixerGroup = mixer;
        AudioListenerFollow listener = AudioManager.instance.AudioListener;
        float distance = listener ? Vector3.Distance(listener.transform.position, transform.position) : 0f;
        // Full 0.75 up to 6 m, silent from 13 m, smoothed in between: at 9.5 m the fraction is
        // 0.5, smoothstep keeps 0.5, giving 0.375.
        source.volume = 0.75f * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(6f, 13f, distance)));
        if (source.clip != clip) source.clip = clip;
        if (!source.isPlaying) source.Play();
    }

    private void OnDisable() { if (source) source.Stop(); }
    private void OnDestroy() { if (source) source.Stop(); }
    internal static void DisposeAssets()
    {
        if (clip) Destroy(clip);
        clip = null;
        attempted = loading = false;
    }
}
