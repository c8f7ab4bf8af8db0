namespace BribeZa.Audio;

using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// The sound hook: the clip the game picks for a Sound is resolved (Copper Golem first, then the
/// catalog) and swapped in for the one call, as ExplosiveMineAudioPatch.PlayReplacement does, so the
/// game's routing, position and source lifetime follow the replacement clip.
/// </summary>
internal static class SoundReplacement
{
    internal sealed class Saved
    {
        internal AudioClip[] Sounds;
        internal float Pitch, PitchRandom, Volume;
    }

    /// <summary>
    /// The Photon Blaster's own SemiLaser sounds. The C.A.R.T. Laser plays clips of the same names,
    /// and only the blaster's beam one-shots get the longer range.
    /// </summary>
    private static readonly ConditionalWeakTable<Sound, ItemGunLaser> BlasterSounds = new();

    internal static void RegisterBlaster(ItemGunLaser laser)
    {
        if (!laser.semiLaser) return;
        foreach (var field in AccessTools.GetDeclaredFields(typeof(SemiLaser)))
            if (field.FieldType == typeof(Sound) && !field.IsStatic && field.GetValue(laser.semiLaser) is Sound sound)
                BlasterSounds.GetValue(sound, _ => laser);
    }

    internal static bool WiderRange(Sound sound, AudioClip original) =>
        PhotonBlasterAudio.OwnsLoop(sound) && original.name == LaserBeamAudio.BeamLoop ||
        PhotonBlasterAudio.OwnsCharge(sound) && original.name == LaserBeamAudio.Charge ||
        LaserBeamAudio.IsBeamOneShot(original.name) && BlasterSounds.TryGetValue(sound, out _);

    /// <summary>
    /// Picks the clip the game would play and swaps in its replacement, pitch and gain. Returns null
    /// where nothing changes.
    /// </summary>
    internal static Saved Swap(Sound sound, AudioClip original)
    {
        ClipCatalog catalog = Plugin.Instance?.Catalog;
        if (catalog is null || !original) return null;
        float pitch = sound.Pitch, random = sound.PitchRandom, volume = sound.Volume;
        if (CopperGolemAudio.TryResolve(original, sound, out AudioClip replacement))
        {
            pitch = CopperGolemAudio.Pitch(sound, pitch);
            random = 0f;
            // Hurt and death voices are raised, but a source volume stays at most 1.
            volume = Mathf.Min(volume * CopperGolemAudio.PlaybackGain(sound), 1f);
        }
        else
        {
            replacement = catalog.Resolve(original);
            pitch = catalog.ResolvePitch(original, pitch);
        }
        if (replacement == original && pitch == sound.Pitch && volume == sound.Volume) return null;
        return Set(sound, replacement, pitch, random, volume);
    }

    internal static Saved Set(Sound sound, AudioClip clip, float pitch, float random, float volume)
    {
        var saved = new Saved { Sounds = sound.Sounds, Pitch = sound.Pitch, PitchRandom = sound.PitchRandom, Volume = sound.Volume };
        sound.Sounds = new[] { clip };
        sound.Pitch = pitch; sound.PitchRandom = random; sound.Volume = volume;
        return saved;
    }

    internal static void Restore(Sound sound, Saved saved)
    {
        if (saved is null) return;
        sound.Sounds = saved.Sounds; sound.Pitch = saved.Pitch; sound.PitchRandom = saved.PitchRandom; sound.Volume = saved.Volume;
    }

    internal static AudioClip Pick(Sound sound) =>
        sound.Sounds is { Length: > 0 } clips ? clips[Random.Range(0, clips.Length)] : null;
}

[HarmonyPatch(typeof(Sound), nameof(Sound.Play), typeof(Vector3), typeof(float), typeof(float), typeof(float), typeof(float))]
internal static class SoundPlayPatch
{
    /// <summary>Arguments 2 and 4 are the game's falloff multipliers, on screen and off.</summary>
    private static void Prefix(Sound __instance, ref float __2, ref float __4, out SoundReplacement.Saved __state)
    {
        AudioClip original = SoundReplacement.Pick(__instance);
        __state = SoundReplacement.Swap(__instance, original);
        if (original && SoundReplacement.WiderRange(__instance, original))
        { __2 *= LaserBeamAudio.RangeMultiplier; __4 *= LaserBeamAudio.RangeMultiplier; }
    }

    private static void Finalizer(Sound __instance, SoundReplacement.Saved __state) => SoundReplacement.Restore(__instance, __state);
}

/// <summary>
/// A loop keeps the clip it started with: while its source plays one, that clip is the one offered
/// again, so each frame's call neither re-rolls the variant nor counts another hit.
/// </summary>
[HarmonyPatch(typeof(Sound), nameof(Sound.PlayLoop))]
internal static class SoundPlayLoopPatch
{
    /// <summary>Argument 4 is the game's falloff multiplier.</summary>
    private static void Prefix(Sound __instance, bool playing, ref float __4, out SoundReplacement.Saved __state)
    {
        __state = null;
        AudioSource source = __instance.Source;
        AudioClip original = SoundReplacement.Pick(__instance);
        if (!original) return;
        if (SoundReplacement.WiderRange(__instance, original)) __4 *= LaserBeamAudio.RangeMultiplier;
        if (!playing) return;
        if (source && source.isPlaying && CopperGolemAudio.IsOwned(source.clip))
            __state = SoundReplacement.Set(__instance, source.clip, CopperGolemAudio.Pitch(__instance, __instance.Pitch), 0f, __instance.Volume);
        else if (source && source.isPlaying && Plugin.Instance.Catalog.IsOwned(source.clip))
            __state = SoundReplacement.Set(__instance, source.clip, Plugin.Instance.Catalog.ResolvePitch(original, __instance.Pitch), __instance.PitchRandom, __instance.Volume);
        else __state = SoundReplacement.Swap(__instance, original);
    }

    private static void Finalizer(Sound __instance, SoundReplacement.Saved __state) => SoundReplacement.Restore(__instance, __state);
}

[HarmonyPatch(typeof(ItemGunLaser), "Start")]
internal static class PhotonBlasterSoundsPatch
{
    private static void Postfix(ItemGunLaser __instance) => SoundReplacement.RegisterBlaster(__instance);
}
