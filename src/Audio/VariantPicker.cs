using System;

namespace BribeZa.Audio;

/// <summary>
/// Picks which variant of a rule plays. One picker serves every rule of a catalog.
/// </summary>
internal sealed class VariantPicker
{
    private readonly Random random = new();

    /// <summary>An index in [0, count).</summary>
    internal int Next(int count) => random.Next(count);
}
