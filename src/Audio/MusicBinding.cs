using UnityEngine;

namespace BribeZa.Audio;

/// <summary>
/// Sits on a music AudioSource whose clip a "music" rule maps. While Music is on the source plays the
/// replacement; when it is switched off, live, the game's clip comes back. A clip the game assigns
/// later is evaluated again.
/// </summary>
internal sealed class MusicBinding : MonoBehaviour
{
    private AudioSource source;
    private AudioClip original, replacement;

    /// <summary>Binds every source, inactive ones included, whose clip is a music key.</summary>
    internal static void Discover()
    {
        ClipCatalog catalog = Plugin.Instance?.Catalog;
        if (catalog is null) return;
        foreach (var source in FindObjectsOfType<AudioSource>(true))
        {
            if (!source.clip || !catalog.IsMusic(source.clip.name) || source.GetComponent<MusicBinding>()) continue;
            var binding = source.gameObject.AddComponent<MusicBinding>();
            binding.source = source;
            binding.original = source.clip;
            binding.Apply();
        }
    }

    /// <summary>Puts the game's clips back and removes every binding.</summary>
    internal static void RestoreAll()
    {
        foreach (var binding in FindObjectsOfType<MusicBinding>(true))
        {
            if (binding.source && binding.replacement && binding.source.clip == binding.replacement) binding.Play(binding.original);
            Destroy(binding);
        }
    }

    private void Update()
    {
        if (!source) return;
        // A clip assigned by the game replaces the remembered original.
        if (source.clip != replacement && source.clip != original) { original = source.clip; replacement = null; }
        Apply();
    }

    private void Apply()
    {
        ClipCatalog catalog = Plugin.Instance.Catalog;
        bool on = original && catalog.IsMusic(original.name) && catalog.EnabledFor(original.name);
        if (on && !replacement) { replacement = catalog.Resolve(original); Play(replacement); }
        else if (!on && replacement) { replacement = null; Play(original); }
    }

    /// <summary>Swaps the clip and keeps the source playing if it was.</summary>
    private void Play(AudioClip clip)
    {
        bool playing = source.isPlaying;
        source.clip = clip;
        if (playing) source.Play();
    }
}
