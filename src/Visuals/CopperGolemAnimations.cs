/*
 * Holds keyframed pose offsets for seven clips and adds one weighted frame of any clip onto a
 * rig's per-part rotation, position and scale values. Apply uses the clip's enum value as an index
 * to pick its Definition. It maps the caller's elapsed seconds into the clip, wrapping them for
 * looping clips and clamping them for the one non-looping clip. Then, for each Channel, it calls
 * Sample to interpolate between the keys around that time, scales the result by weight and
 * accumulates it into the rig entry named by the channel's part and target. Apply only adds or
 * subtracts, so several clips can be layered in one frame by calling it once per clip. Unless the
 * rig's values are reset between frames, repeated calls keep building on the previous frame's
 * result. Length exposes each clip's duration, which is the same bound Apply wraps or clamps
 * against.
 */
using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// Has no mutable state of its own. The only static field is the readonly Definitions table, and
/// every call writes only to the rig passed in, so the same clip data can drive any number of rigs.
/// </summary>
internal static class CopperGolemAnimations
{
    /// <summary>
    /// Each member's integer value is used directly as an index into Definitions, so members must
    /// stay in the same order as the table entries, with exactly one entry per member. Inserting a
    /// member here without inserting its Definition at the same position shifts every later clip
    /// onto the wrong data. A value cast from an integer outside 0 to 6 throws
    /// IndexOutOfRangeException in Length, and in Apply whenever the weight is positive.
    /// </summary>
    internal enum Clip
    {
        /// <summary>
        /// Index 0 is a 0.8333 s looping definition whose keys are all cubic and whose channels are
        /// rotation only. Keys sit at 0, 0.2083, 0.4167, 0.625 and 0.8333 s. Each channel's last
        /// key equals its first, so the wrap back to 0 has no jump. Parts 2 and 3 swing in opposite
        /// phase (70 to -80 against -80 to 70), as do parts 4 and 5.
        /// </summary>
        Walk,
        /// <summary>
        /// Index 1 is the only definition with Loop false. It is 3.5 s long, so Apply clamps time
        /// and the pose freezes on the 3.5 s keys once that time is passed. Only parts 0 and 1 have
        /// channels, both linear rotation. Part 1 ends with a Y value of 360 and holds it after 3
        /// s.
        /// </summary>
        Idle,
        /// <summary>
        /// Index 2 is a 0.8333 s loop on the same key times as Walk. Parts 0, 4 and 5 use cubic
        /// swing keys with half the Walk amplitudes (for example ±30 instead of ±60 on part 4), and
        /// part 1 matches Walk. Parts 2 and 3 have single-key channels, which Sample returns
        /// unchanged at every time, so they act as fixed offsets for the whole loop.
        /// </summary>
        WalkItem,
        /// <summary>
        /// Index 3 is a 3 s loop with linear rotation and position channels for all six parts.
        /// Every channel starts at zero at 0 s and is back at zero at 3 s, so wrapping from the end
        /// to the start does not jump.
        /// </summary>
        ItemDrop,
        /// <summary>
        /// Index 4 is a 3 s loop and the only definition that carries a Scale channel. Its part 5
        /// rotation channel starts at 0.125 s rather than 0 and ends at 2.25 s, so Sample holds the
        /// first key before 0.125 s and the last key after 2.25 s.
        /// </summary>
        ItemNoDrop,
        /// <summary>
        /// Index 5 is a 3 s loop. All channels except part 2's end at 2.9583 s with zero values.
        /// From there to 3 s, Sample holds those last keys, so those parts sit at zero offset for
        /// the final 0.0417 s.
        /// </summary>
        ItemGet,
        /// <summary>
        /// Index 6 is a 3 s loop with linear rotation and position channels for all six parts. The
        /// channels for parts 0, 4 and 5 end at 2.9583 s, and Sample holds their last keys until
        /// the loop wraps.
        /// </summary>
        ItemNoGet
    }

    /// <summary>
    /// Selects which rig collection a channel writes to and with what sign. Apply's switch has no
    /// default branch, so a value outside these three would be skipped without error.
    /// </summary>
    private enum Target
    {
        /// <summary>
        /// Applied to rig.Positions with the sign flipped. At weight 1, a key of (0, -0.6, 0) adds
        /// 0.6 to the part's Y.
        /// </summary>
        Position,
        /// <summary>
        /// Added to rig.Rotations as a plain vector sum. Values such as 360 or 319.3 pass through
        /// as they are and are not wrapped into a smaller range here.
        /// </summary>
        Rotation,
        /// <summary>
        /// Added to rig.Scales as an offset, so a key of (0, 0, 0) leaves the part's scale as it
        /// was rather than shrinking it to nothing.
        /// </summary>
        Scale
    }

    /// <summary>
    /// One keyframe: a time within the clip, the vector reached at that time, and how the segment
    /// that ends at this key is interpolated.
    /// </summary>
    private readonly struct Key
    {
        /// <summary>
        /// Seconds from the clip's start. Sample scans keys in array order and stops at the first
        /// whose Time is not below the query, so a channel's keys must be in ascending order. Two
        /// keys sharing a Time act as a step: at exactly that time the first one's value is
        /// returned, and just after it the segment starts from the second.
        /// </summary>
        internal readonly float Time;
        /// <summary>
        /// The offset reached at Time, in whatever units the target rig collection uses. Apply
        /// multiplies it by weight, and negates it for positions, before combining it with the rig.
        /// </summary>
        internal readonly Vector3 Value;
        /// <summary>
        /// Read only from the later key of a segment. When true, Sample blends with a Catmull-Rom
        /// curve through this key, the previous key and their outer neighbours. When false, it
        /// blends linearly. The earlier key's flag has no effect on that segment.
        /// </summary>
        internal readonly bool Cubic;

        /// <summary>
        /// Plain field assignment with no validation. Ascending times and sensible values are kept
        /// only by how the table is written.
        /// </summary>
        internal Key(float time, Vector3 value, bool cubic)
        {
            Time = time;
            Value = value;
            Cubic = cubic;
        }
    }

    /// <summary>
    /// Animates one target (position, rotation or scale) of one part over time. A Definition lists
    /// several channels, and Apply evaluates each one independently, so two channels naming the
    /// same part and target would both contribute and their values would sum.
    /// </summary>
    private readonly struct Channel
    {
        /// <summary>
        /// Index into the rig's Rotations, Positions and Scales. The table uses parts 0 to 5, and
        /// Apply passes this value straight to the rig without checking its range.
        /// </summary>
        internal readonly int Part;
        /// <summary>
        /// Picks which of the three rig collections receives the sampled value, and therefore
        /// whether Apply adds it or subtracts it.
        /// </summary>
        internal readonly Target Type;
        /// <summary>
        /// Must hold at least one key. With an empty array, Sample would compute an upper index of
        /// -1 and throw IndexOutOfRangeException. A single key gives a constant offset at every
        /// time, which is how WalkItem fixes parts 2 and 3.
        /// </summary>
        internal readonly Key[] Keys;

        /// <summary>
        /// Stores the given key array itself, not a copy, as C# array assignment does. The channel
        /// and its caller share one array.
        /// </summary>
        internal Channel(int part, Target type, Key[] keys)
        {
            Part = part;
            Type = type;
            Keys = keys;
        }
    }

    /// <summary>
    /// Everything one Clip needs: the duration used to wrap or clamp time, whether it loops, and
    /// the channels to sample.
    /// </summary>
    private readonly struct Definition
    {
        /// <summary>
        /// Upper bound for the time handed to Sample, and the value Length returns. A channel's
        /// keys may stop before it (several item channels end at 2.9583 of 3 s), and Sample holds
        /// each channel's last key through that tail.
        /// </summary>
        internal readonly float Length;
        /// <summary>
        /// True makes Apply wrap elapsed seconds with Mathf.Repeat, so the clip restarts. False
        /// clamps them to 0..Length, so the pose freezes on its end keys after playback and on its
        /// start keys before it.
        /// </summary>
        internal readonly bool Loop;
        /// <summary>
        /// Evaluated in array order. Each channel only adds into, or subtracts from, the rig, so
        /// the order changes the sum at most by floating-point rounding.
        /// </summary>
        internal readonly Channel[] Channels;

        internal Definition(float length, bool loop, Channel[] channels)
        {
            Length = length;
            Loop = loop;
            Channels = channels;
        }
    }

    /// <summary>
    /// Returns the clip's duration in seconds, the same value Apply wraps or clamps against: 3.5
    /// for Clip.Idle, 0.8333 for Clip.Walk and 3 for the item clips. The enum is cast to an int
    /// index without a range check.
    /// </summary>
    internal static float Length(Clip clip)
        => Definitions[(int)clip].Length;

    /// <summary>
    /// Adds one frame of the clip, scaled by weight, onto the rig's current values. The caller
    /// supplies seconds as elapsed clip time. Weight 1 applies the keys as written and 0.5 halves
    /// every offset. Weights above 1 are not capped and exaggerate the offsets. Nothing is reset
    /// here: blending is done by calling Apply once per clip with that clip's weight, and the rig
    /// must be restored between frames or the offsets compound.
    /// </summary>
    internal static void Apply(CopperGolemRig rig, Clip clip, float seconds, float weight)
    {
        // Zero or negative weight returns before any lookup, so a fully faded-out clip costs
        // nothing and a negative weight never inverts a clip. The check comes before indexing
        // Definitions, so even an out-of-range Clip value is harmless while its weight is not
        // positive.
        if (weight <= 0f)
            return;
        // The enum value indexes the table directly, so this relies on the Clip order matching the
        // Definitions order.
        Definition definition = Definitions[(int)clip];
        // Looping example: seconds 1.0 on a 0.8333 s clip wraps to 0.1667. Mathf.Repeat also maps
        // negative input into range, so -0.1 becomes 0.7333. Non-looping example: Idle at 5 s
        // clamps to 3.5, and at -1 s clamps to 0.
        float time = definition.Loop ? Mathf.Repeat(seconds, definition.Length) : Mathf.Clamp(seconds, 0f, definition.Length);
        // Every channel is sampled at the same clip time, so all parts in one clip stay in step.
        foreach (Channel channel in definition.Channels)
        {
            // Weight scales the whole sampled vector. The Walk part 2 X value of about -14.4 at
            // time 0.2083 becomes about -7.2 at weight 0.5 and about -14.4 again at weight 1.
            Vector3 value = Sample(channel.Keys, time) * weight;
            // A Target outside the three cases matches no branch and writes nothing.
            switch (channel.Type)
            {
                case Target.Rotation:
                    // Rotations accumulate as vectors: two clips each adding (0, 20, 0) give (0,
                    // 40, 0) on that part. No wrapping into a fixed range happens here.
                    rig.Rotations[channel.Part] += value;
                    break;
                case Target.Position:
                    // Subtracted rather than added, so each stored position key is the negation of
                    // the offset actually applied. A new Position channel must be authored with
                    // that sign. For example, a key of (0, -0.88303, 0) at weight 0.5 raises the
                    // part's Y by about 0.44.
                    rig.Positions[channel.Part] -= value;
                    break;
                case Target.Scale:
                    // Scale keys are offsets added to the part's current scale. A key of (0.1,
                    // 0.1, 0.1) at weight 0.5 adds 0.05 on each axis, and zero keys leave scale
                    // unchanged.
                    rig.Scales[channel.Part] += value;
                    break;
            }
        }
    }

    /// <summary>
    /// Returns a channel's value at a time that Apply has already wrapped or clamped. It finds the
    /// two keys around the time, turns the time's place between them into a 0..1 fraction, then
    /// blends linearly or along a Catmull-Rom curve depending on the later key's Cubic flag. Times
    /// before the first key or after the last return that key's value unchanged.
    /// </summary>
    private static Vector3 Sample(Key[] keys, float time)
    {
        // Starts at the first key. After the scan, upper is the first key whose Time is at least
        // the query, or keys.Length if the time is past every key.
        int upper = 0;
        // Linear scan in array order, which is why keys must be sorted ascending. For Idle part 0
        // at time 0.0625, key 0 (time 0) is passed and key 1 (time 0.125) stops the scan, leaving
        // upper at 1.
        while (upper < keys.Length && time > keys[upper].Time)
            upper++;
        // The key just before upper. When the time is at or before the first key, upper is 0 and
        // lower is clamped to 0 too, so both name the first key.
        int lower = Mathf.Max(0, upper - 1);
        // Pulls upper back onto the last key when the scan ran past the end, so lower and upper
        // both name the last key and its value is held until the clip wraps.
        upper = Mathf.Min(keys.Length - 1, upper);
        // span is zero exactly when lower and upper name the same key: before the first key, after
        // the last, or on a single-key channel. For sorted keys, any two distinct bracketing keys
        // have a positive span.
        float span = keys[upper].Time - keys[lower].Time;
        // The zero-span guard avoids dividing by zero and selects the from value. Otherwise the
        // fraction is the share of the segment already elapsed: for the Idle example, (0.0625 - 0)
        // / (0.125 - 0) = 0.5. Clamp01 keeps it within 0..1.
        float position = span <= 0f ? 0f : Mathf.Clamp01((time - keys[lower].Time) / span);
        // Start of the segment. For the Idle example this is (0, 0, 0).
        Vector3 from = keys[lower].Value;
        // End of the segment. For the Idle example this is (0, -35, 0).
        Vector3 to = keys[upper].Value;
        // The flag is read from the later key only, so marking one key cubic curves only the
        // segment that arrives at it.
        if (!keys[upper].Cubic)
            return Vector3.LerpUnclamped(from, to, position);
        // Outer neighbour before the segment. For the first segment it falls back to the first key
        // itself. It does not reach around to the end of a looping clip, so the curve's slope at
        // the loop seam comes from clamped neighbours only.
        Vector3 beforeFrom = keys[Mathf.Max(0, lower - 1)].Value;
        // Outer neighbour after the segment, clamped to the last key when the segment ends there.
        // On a three-key channel such as Walk part 2, the segment from key 0 to key 1 uses key 2
        // here.
        Vector3 afterTo = keys[Mathf.Min(keys.Length - 1, upper + 1)].Value;
        // Uniform Catmull-Rom spline with P0 = beforeFrom, P1 = from, P2 = to and P3 = afterTo. It
        // returns from at fraction 0 and to at fraction 1, and can swing beyond the straight line
        // between them. Example: Walk part 2 X at time 0.2083 has from 70, to -80, both neighbours
        // 70 and a fraction of about 0.5. The terms 140, -150 × 0.5, -600 × 0.25 and 450 × 0.125
        // sum to -28.75, which halves to about -14.4, where a linear blend would give -5.
        return 0.5f * (
            2f * from
            + (to - beforeFrom) * position
            + (2f * beforeFrom - 5f * from + 4f * to - afterTo) * position * position
            + (3f * from - beforeFrom - 3f * to + afterTo) * position * position * position);
    }

    /// <summary>
    /// Seven clip definitions in Clip enum order. Each holds channels for some of parts 0 to 5.
    /// Cubic keys appear only in the Walk and WalkItem entries; the rest are linear. The four item
    /// clips at indices 3 to 6 are 3 s loops whose part 0 rotation keys are identical up to 1.625 s
    /// and then diverge. Sample relies on each key array being non-empty and in ascending time
    /// order. A new clip needs a Definition here and a Clip member at the matching position.
    /// </summary>
    private static readonly Definition[] Definitions = new[]
    {
        new Definition(0.8333f, true, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(10f, 15f, 0f), true),
                new Key(0.2083f, new Vector3(10f, -1.87f, -10f), true),
                new Key(0.4167f, new Vector3(10f, -15f, 0f), true),
                new Key(0.625f, new Vector3(10f, -0.82f, 10f), true),
                new Key(0.8333f, new Vector3(10f, 15f, 0f), true)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-10f, 0f, 0f), true),
                new Key(0.2083f, new Vector3(-10f, 1.87f, 10f), true),
                new Key(0.4167f, new Vector3(-10f, 0f, 0f), true),
                new Key(0.625f, new Vector3(-10f, 0.82f, -10f), true),
                new Key(0.8333f, new Vector3(-10f, 0f, 0f), true)
            }),
            new Channel(2, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(70f, 0f, 0f), true),
                new Key(0.4167f, new Vector3(-80f, 0f, 0f), true),
                new Key(0.8333f, new Vector3(70f, 0f, 0f), true)
            }),
            new Channel(3, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-80f, 0f, 0f), true),
                new Key(0.4167f, new Vector3(70f, 0f, 0f), true),
                new Key(0.8333f, new Vector3(-80f, 0f, 0f), true)
            }),
            new Channel(4, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-60f, 0f, 0f), true),
                new Key(0.4167f, new Vector3(60f, 0f, 0f), true),
                new Key(0.8333f, new Vector3(-60f, 0f, 0f), true)
            }),
            new Channel(5, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(60f, 0f, 0f), true),
                new Key(0.4167f, new Vector3(-60f, 0f, 0f), true),
                new Key(0.8333f, new Vector3(60f, 0f, 0f), true)
            })
        }),
        new Definition(3.5f, false, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -35f, 0f), false),
                new Key(0.5f, new Vector3(0f, -35f, 0f), false),
                new Key(0.625f, new Vector3(0f, 35f, 0f), false),
                new Key(1.2083f, new Vector3(0f, 35f, 0f), false),
                new Key(2.7083f, new Vector3(0f, 35f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false),
                new Key(3.5f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.5f, new Vector3(0f, 0f, 0f), false),
                new Key(0.625f, new Vector3(0f, 0f, 0f), false),
                new Key(1.2083f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5f, new Vector3(0f, 300f, 0f), false),
                new Key(1.6667f, new Vector3(0f, 300f, 0f), false),
                new Key(1.75f, new Vector3(-25f, 300f, 0f), false),
                new Key(2.7083f, new Vector3(-25f, 300f, 0f), false),
                new Key(3f, new Vector3(0f, 360f, 0f), false),
                new Key(3.5f, new Vector3(0f, 360f, 0f), false)
            })
        }),
        new Definition(0.8333f, true, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(10f, 7.5f, 0f), true),
                new Key(0.2083f, new Vector3(10f, -1.87f, -5f), true),
                new Key(0.4167f, new Vector3(10f, -7.5f, 0f), true),
                new Key(0.625f, new Vector3(10f, -0.82f, 5f), true),
                new Key(0.8333f, new Vector3(10f, 7.5f, 0f), true)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-10f, 0f, 0f), true),
                new Key(0.2083f, new Vector3(-10f, 1.87f, 10f), true),
                new Key(0.4167f, new Vector3(-10f, 0f, 0f), true),
                new Key(0.625f, new Vector3(-10f, 0.82f, -10f), true),
                new Key(0.8333f, new Vector3(-10f, 0f, 0f), true)
            }),
            new Channel(2, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-59.78638f, -6.49053f, -3.76613f), false)
            }),
            new Channel(3, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-59.78638f, 6.49053f, 3.76613f), false)
            }),
            new Channel(3, Target.Position, new[]
            {
                new Key(0f, new Vector3(-0.21129f, 0.0212f, -0.07004f), false)
            }),
            new Channel(4, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-30f, 0f, 0f), true),
                new Key(0.4167f, new Vector3(30f, 0f, 0f), true),
                new Key(0.8333f, new Vector3(-30f, 0f, 0f), true)
            }),
            new Channel(5, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(30f, 0f, 0f), true),
                new Key(0.4167f, new Vector3(-30f, 0f, 0f), true),
                new Key(0.8333f, new Vector3(30f, 0f, 0f), true)
            })
        }),
        new Definition(3f, true, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(18f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(24f, 0f, 0f), false),
                new Key(0.375f, new Vector3(15f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.75f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.8333f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(0.9167f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.0417f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.125f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2083f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2917f, new Vector3(13.92716f, 26.80536f, 6.38918f), false),
                new Key(1.625f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(1.6667f, new Vector3(21.43f, 26.81f, 6.39f), false),
                new Key(1.7917f, new Vector3(21.43f, 26.81f, 6.39f), false),
                new Key(1.8333f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(2.0417f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(2.125f, new Vector3(12.40725f, 0f, 0.00783f), false),
                new Key(2.1667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(2.375f, new Vector3(-7.5f, 0f, 0f), false),
                new Key(2.4167f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.5417f, new Vector3(0f, 0f, 0f), false),
                new Key(2.625f, new Vector3(15f, 0f, 0f), false),
                new Key(2.6667f, new Vector3(17.5f, 0f, 0f), false),
                new Key(2.7083f, new Vector3(22.5f, 0f, 0f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(0, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0.6f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0.5f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0.4f, 0f), false),
                new Key(1.6667f, new Vector3(-0.01805f, -0.88303f, -0.09783f), false),
                new Key(1.7917f, new Vector3(-0.01805f, -0.88303f, -0.09783f), false),
                new Key(1.8333f, new Vector3(0f, -0.6f, 0f), false),
                new Key(2.0417f, new Vector3(0f, -0.6f, 0f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.375f, new Vector3(0f, -0f, -1f), false),
                new Key(2.4583f, new Vector3(0f, -0f, -1f), false),
                new Key(2.5417f, new Vector3(0f, -0f, 0f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.25f, new Vector3(-2.5f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(-5f, 0f, 0f), false),
                new Key(0.375f, new Vector3(0f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, 0f, 0f), false),
                new Key(0.6667f, new Vector3(0f, -20f, 0f), false),
                new Key(0.75f, new Vector3(0f, -20f, 0f), false),
                new Key(0.8333f, new Vector3(0f, 10f, 0f), false),
                new Key(1.0417f, new Vector3(0f, 10f, 0f), false),
                new Key(1.1667f, new Vector3(0f, 10f, 0f), false),
                new Key(1.2083f, new Vector3(0f, 27.5f, 0f), false),
                new Key(1.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5f, new Vector3(0f, -2.5f, 0f), false),
                new Key(1.625f, new Vector3(0f, -2.5f, 0f), false),
                new Key(1.6667f, new Vector3(9.73588f, -1.93433f, -3.73384f), false),
                new Key(1.7083f, new Vector3(9.73588f, -1.93433f, -3.73384f), false),
                new Key(1.7917f, new Vector3(10.15255f, -1.93433f, -3.73384f), false),
                new Key(1.8333f, new Vector3(17.86088f, -1.93433f, -3.73384f), false),
                new Key(1.875f, new Vector3(17.23588f, -1.93433f, -3.73384f), false),
                new Key(1.9167f, new Vector3(17.23588f, -1.93433f, -3.73384f), false),
                new Key(2.0417f, new Vector3(17.23588f, -1.93433f, -3.73384f), false),
                new Key(2.0833f, new Vector3(-0.26f, -1.93f, -3.73f), false),
                new Key(2.1667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.5417f, new Vector3(-15f, 0f, 0f), false),
                new Key(2.6667f, new Vector3(-15f, 0f, 0f), false),
                new Key(2.7083f, new Vector3(-5f, 0f, 0f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(1, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.1667f, new Vector3(0f, 0.15451f, 0.47553f), false),
                new Key(0.25f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.0417f, new Vector3(0f, -0f, 0f), false),
                new Key(1.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5f, new Vector3(0f, -0f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.875f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.9167f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(2.0417f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(2.0833f, new Vector3(-0.39f, -0.52f, -2.21f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(2.6667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(2, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.2917f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.375f, new Vector3(10f, 0f, 32.5f), false),
                new Key(0.4167f, new Vector3(-34.55418f, 11.73507f, 36.8361f), false),
                new Key(0.4583f, new Vector3(-117.82767f, 2.94538f, 0.22703f), false),
                new Key(0.5417f, new Vector3(-97.7902f, 0.73403f, 1.39387f), false),
                new Key(0.5833f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.75f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.8333f, new Vector3(-95.83405f, 33.18639f, -0.40081f), false),
                new Key(1.5f, new Vector3(-95.83f, 33.19f, -0.4f), false),
                new Key(1.5833f, new Vector3(-44.60123f, 10.14454f, 8.66307f), false),
                new Key(1.8333f, new Vector3(-4.31506f, 6.54961f, 13.21388f), false),
                new Key(2.0833f, new Vector3(-4.31506f, 6.54961f, 13.21388f), false),
                new Key(2.125f, new Vector3(-4.31506f, 6.54961f, 13.21388f), false),
                new Key(2.2083f, new Vector3(-113.7629f, 21.38835f, 15.48184f), false),
                new Key(2.4583f, new Vector3(-113.76f, 21.39f, 15.48f), false),
                new Key(2.5417f, new Vector3(-39.99304f, 7.3511f, 14.05666f), false),
                new Key(2.625f, new Vector3(68.07913f, -3.61348f, 1.39182f), false),
                new Key(2.6667f, new Vector3(193.16708f, -1.90441f, -0.43495f), false),
                new Key(2.7083f, new Vector3(250.66708f, -1.90441f, -0.43495f), false),
                new Key(2.7917f, new Vector3(264.19006f, -4.41519f, -0.66792f), false),
                new Key(2.8333f, new Vector3(270.53693f, 16.03493f, 0.47968f), false),
                new Key(2.875f, new Vector3(319.31668f, 17.97846f, 1.34328f), false),
                new Key(2.9167f, new Vector3(0f, -5f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(2, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(0.375f, new Vector3(0f, -0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(0.75f, new Vector3(0f, -0f, 0f), false),
                new Key(0.8333f, new Vector3(0.25358f, 0.20153f, 2.21248f), false),
                new Key(1.5f, new Vector3(0.25f, 0.2f, 2.21f), false),
                new Key(1.5417f, new Vector3(-0.79739f, 0.10573f, 1.70592f), false),
                new Key(1.5833f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(1.8333f, new Vector3(-0.51052f, 0.38088f, 0.79745f), false),
                new Key(2.0833f, new Vector3(-0.51052f, 0.38088f, 0.79745f), false),
                new Key(2.125f, new Vector3(-0.51052f, 0.38088f, 0.79745f), false),
                new Key(2.4583f, new Vector3(-0.51f, 0.38f, 0.8f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(3, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(25f, 0f, -37.5f), false),
                new Key(0.25f, new Vector3(-21.59341f, -12.60837f, -45.69252f), false),
                new Key(0.2917f, new Vector3(-120.7755f, -5.21988f, -2.02064f), false),
                new Key(0.375f, new Vector3(-98.27419f, -1.79323f, -1.15048f), false),
                new Key(0.4167f, new Vector3(-93.27f, -1.79f, -1.15f), false),
                new Key(0.5417f, new Vector3(-93.27419f, -1.79323f, -1.15048f), false),
                new Key(0.5833f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(0.7083f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.1667f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.2083f, new Vector3(-95.75f, -2.42f, 5.97f), false),
                new Key(1.25f, new Vector3(-98.4029f, -17.39503f, 6.85104f), false),
                new Key(1.2917f, new Vector3(-101.24523f, -29.87096f, 7.69993f), false),
                new Key(1.5833f, new Vector3(-101.25f, -29.87f, 7.7f), false),
                new Key(1.6667f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(1.8333f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.0417f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.25f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.2917f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.3333f, new Vector3(-88.58526f, -17.10045f, 11.7676f), false),
                new Key(2.4583f, new Vector3(-88.59f, -17.1f, 11.77f), false),
                new Key(2.5417f, new Vector3(-46.59531f, -16.13694f, -3.85578f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(3, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.00677f, 0.76064f, 3.19059f), false),
                new Key(2.4583f, new Vector3(0.0512f, 0.76176f, 3.12882f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(4, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.125f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.1667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(2.375f, new Vector3(2.5f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(5f, 0f, 0f), false),
                new Key(2.5417f, new Vector3(5f, 0f, 0f), false),
                new Key(2.5833f, new Vector3(5f, 0f, 0f), false),
                new Key(2.625f, new Vector3(0f, 0f, 0f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(4, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.125f, new Vector3(0f, -0f, 0f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.375f, new Vector3(0f, -0.0909f, -0.10834f), false),
                new Key(2.4583f, new Vector3(0f, -0.09f, -0.11f), false),
                new Key(2.5417f, new Vector3(0f, -0.09f, -0.11f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(5, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.125f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.1667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(2.375f, new Vector3(2.5f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(5f, 0f, 0f), false),
                new Key(2.5417f, new Vector3(5f, 0f, 0f), false),
                new Key(2.5833f, new Vector3(5f, 0f, 0f), false),
                new Key(2.625f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(5, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.125f, new Vector3(0f, -0f, 0f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.375f, new Vector3(0f, -0.0909f, -0.10834f), false),
                new Key(2.4583f, new Vector3(0f, -0.09f, -0.11f), false),
                new Key(2.5417f, new Vector3(0f, -0.09f, -0.11f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            })
        }),
        new Definition(3f, true, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(18f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(24f, 0f, 0f), false),
                new Key(0.375f, new Vector3(15f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.75f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.8333f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(0.9167f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.0417f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.125f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2083f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2917f, new Vector3(13.92716f, 26.80536f, 6.38918f), false),
                new Key(1.625f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(1.6667f, new Vector3(21.43f, 26.81f, 6.39f), false),
                new Key(1.7917f, new Vector3(21.43f, 26.81f, 6.39f), false),
                new Key(1.8333f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(2.0417f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(2.1667f, new Vector3(12.40725f, 0f, 0.00783f), false),
                new Key(2.25f, new Vector3(0f, 0f, 0f), false),
                new Key(2.3333f, new Vector3(-2.5f, 0f, 0f), false),
                new Key(2.5f, new Vector3(0f, 0f, 0f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(0, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0.6f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0.5f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0.4f, 0f), false),
                new Key(1.6667f, new Vector3(-0.01805f, -0.88303f, -0.09783f), false),
                new Key(1.7917f, new Vector3(-0.01805f, -0.88303f, -0.09783f), false),
                new Key(1.8333f, new Vector3(0f, -0.6f, 0f), false),
                new Key(2.0417f, new Vector3(0f, -0.6f, 0f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5f, new Vector3(0f, -0f, 0f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.25f, new Vector3(-2.5f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(-5f, 0f, 0f), false),
                new Key(0.375f, new Vector3(0f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, 0f, 0f), false),
                new Key(0.6667f, new Vector3(0f, -20f, 0f), false),
                new Key(0.75f, new Vector3(0f, -20f, 0f), false),
                new Key(0.8333f, new Vector3(0f, 10f, 0f), false),
                new Key(1.0417f, new Vector3(0f, 10f, 0f), false),
                new Key(1.1667f, new Vector3(0f, 10f, 0f), false),
                new Key(1.2083f, new Vector3(0f, 27.5f, 0f), false),
                new Key(1.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5f, new Vector3(0f, -2.5f, 0f), false),
                new Key(1.625f, new Vector3(0f, -2.5f, 0f), false),
                new Key(1.6667f, new Vector3(9.73588f, -1.93433f, -3.73384f), false),
                new Key(1.7083f, new Vector3(9.73588f, -1.93433f, -3.73384f), false),
                new Key(1.7917f, new Vector3(10.15255f, -1.93433f, -3.73384f), false),
                new Key(1.8333f, new Vector3(17.86088f, -1.93433f, -3.73384f), false),
                new Key(1.875f, new Vector3(17.23588f, -1.93433f, -3.73384f), false),
                new Key(1.9167f, new Vector3(17.23588f, -1.93433f, -3.73384f), false),
                new Key(2.0417f, new Vector3(17.23588f, -1.93433f, -3.73384f), false),
                new Key(2.0833f, new Vector3(-0.26f, -1.93f, -3.73f), false),
                new Key(2.25f, new Vector3(0f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(1.25f, 0f, 0f), false),
                new Key(2.3333f, new Vector3(2.5f, 0f, 0f), false),
                new Key(2.6667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -360f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(1, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.1667f, new Vector3(0f, 0.15451f, 0.47553f), false),
                new Key(0.25f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.0417f, new Vector3(0f, -0f, 0f), false),
                new Key(1.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5f, new Vector3(0f, -0f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.875f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.9167f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(2.0417f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(2.0833f, new Vector3(-0.39f, -0.52f, -2.21f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0.5f), false),
                new Key(2.2917f, new Vector3(0f, 0.01091f, -0.02988f), false),
                new Key(2.3333f, new Vector3(0f, 0.01f, -0.03f), false),
                new Key(2.6667f, new Vector3(0f, 0.01f, -0.03f), false),
                new Key(2.9583f, new Vector3(0f, 0.01f, -0.03f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(2, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.2917f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.375f, new Vector3(10f, 0f, 32.5f), false),
                new Key(0.4167f, new Vector3(-34.55418f, 11.73507f, 36.8361f), false),
                new Key(0.4583f, new Vector3(-117.82767f, 2.94538f, 0.22703f), false),
                new Key(0.5417f, new Vector3(-97.7902f, 0.73403f, 1.39387f), false),
                new Key(0.5833f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.75f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.8333f, new Vector3(-95.83405f, 33.18639f, -0.40081f), false),
                new Key(1.5f, new Vector3(-95.83f, 33.19f, -0.4f), false),
                new Key(1.5833f, new Vector3(-44.60123f, 10.14454f, 8.66307f), false),
                new Key(1.8333f, new Vector3(-4.31506f, 6.54961f, 13.21388f), false),
                new Key(2.0833f, new Vector3(-4.31506f, 6.54961f, 13.21388f), false),
                new Key(2.1667f, new Vector3(-4.31506f, 6.54961f, 13.21388f), false),
                new Key(2.25f, new Vector3(-6.53898f, 13.96898f, 14.34786f), false),
                new Key(2.3333f, new Vector3(3.50393f, -4.70737f, 8.3608f), false),
                new Key(2.4583f, new Vector3(3.50393f, -4.70737f, 8.3608f), false),
                new Key(2.5f, new Vector3(3.90089f, -4.3843f, 3.35549f), false),
                new Key(2.5417f, new Vector3(3.9f, -4.38f, 3.36f), false),
                new Key(2.9167f, new Vector3(3.9f, -4.38f, 3.36f), false),
                new Key(2.9583f, new Vector3(3.90089f, -4.3843f, 3.35549f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(2, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(0.375f, new Vector3(0f, -0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(0.75f, new Vector3(0f, -0f, 0f), false),
                new Key(0.8333f, new Vector3(0.25358f, 0.20153f, 2.21248f), false),
                new Key(1.5f, new Vector3(0.25f, 0.2f, 2.21f), false),
                new Key(1.5417f, new Vector3(-0.79739f, 0.10573f, 1.70592f), false),
                new Key(1.5833f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(1.8333f, new Vector3(-0.51052f, 0.38088f, 0.79745f), false),
                new Key(2.0833f, new Vector3(-0.51052f, 0.38088f, 0.79745f), false),
                new Key(2.1667f, new Vector3(-0.51052f, 0.38088f, 0.79745f), false),
                new Key(2.25f, new Vector3(-0.46f, 0.34f, 0.72f), false),
                new Key(2.3333f, new Vector3(-0.46f, -0.1159f, -0.30086f), false),
                new Key(2.4583f, new Vector3(-0.46f, -0.1159f, -0.30086f), false),
                new Key(2.5f, new Vector3(-0.46f, -0.1159f, -0.30086f), false),
                new Key(2.5417f, new Vector3(-0.46f, 0.88f, -0.3f), false),
                new Key(2.9167f, new Vector3(-0.46f, 0.88f, -0.3f), false),
                new Key(2.9583f, new Vector3(-0.46f, -0.1159f, -0.30086f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(3, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(25f, 0f, -37.5f), false),
                new Key(0.25f, new Vector3(-21.59341f, -12.60837f, -45.69252f), false),
                new Key(0.2917f, new Vector3(-120.7755f, -5.21988f, -2.02064f), false),
                new Key(0.375f, new Vector3(-98.27419f, -1.79323f, -1.15048f), false),
                new Key(0.4167f, new Vector3(-93.27f, -1.79f, -1.15f), false),
                new Key(0.5417f, new Vector3(-93.27419f, -1.79323f, -1.15048f), false),
                new Key(0.5833f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(0.7083f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.1667f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.2083f, new Vector3(-95.75f, -2.42f, 5.97f), false),
                new Key(1.25f, new Vector3(-98.4029f, -17.39503f, 6.85104f), false),
                new Key(1.2917f, new Vector3(-101.24523f, -29.87096f, 7.69993f), false),
                new Key(1.5833f, new Vector3(-101.25f, -29.87f, 7.7f), false),
                new Key(1.6667f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(1.8333f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.0417f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.25f, new Vector3(0f, 0f, -20f), false),
                new Key(2.3333f, new Vector3(2.47864f, -0.32621f, -12.50706f), false),
                new Key(2.4583f, new Vector3(2.47864f, -0.32621f, -12.50706f), false),
                new Key(2.5f, new Vector3(2.41492f, -0.64686f, -5.01363f), false),
                new Key(2.5417f, new Vector3(2.41f, -0.65f, -5.01f), false),
                new Key(2.9167f, new Vector3(2.41f, -0.65f, -5.01f), false),
                new Key(2.9583f, new Vector3(2.41492f, -0.64686f, -5.01363f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(3, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.00677f, 0.76064f, 3.19059f), false),
                new Key(1.8333f, new Vector3(-0.00677f, 0.76064f, 3.19059f), false),
                new Key(2.0417f, new Vector3(-0.00677f, 0.76064f, 3.19059f), false),
                new Key(2.25f, new Vector3(0.03f, 0.76f, 0.45f), false),
                new Key(2.3333f, new Vector3(0.03f, 0.28229f, -0.07133f), false),
                new Key(2.4583f, new Vector3(0.03f, 0.28229f, -0.07133f), false),
                new Key(2.5f, new Vector3(0.03f, 0.28229f, -0.07133f), false),
                new Key(2.5417f, new Vector3(0.03f, 1.28f, -0.07f), false),
                new Key(2.9167f, new Vector3(0.03f, 1.28f, -0.07f), false),
                new Key(2.9583f, new Vector3(0.03f, 0.28229f, -0.07133f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(4, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.1667f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.25f, new Vector3(0f, 0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, 0f, 0f), false),
                new Key(2.5f, new Vector3(0f, 0f, 0f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(4, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5f, new Vector3(0f, -0f, 0f), false),
                new Key(2.875f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(5, Target.Rotation, new[]
            {
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.1667f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.25f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(5, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(5, Target.Scale, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            })
        }),
        new Definition(3f, true, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(18f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(24f, 0f, 0f), false),
                new Key(0.375f, new Vector3(15f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.75f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.8333f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(0.9167f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.0417f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.125f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2083f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2917f, new Vector3(13.92716f, 26.80536f, 6.38918f), false),
                new Key(1.625f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(1.6667f, new Vector3(21.43f, 26.81f, 6.39f), false),
                new Key(1.7917f, new Vector3(21.43f, 26.81f, 6.39f), false),
                new Key(1.8333f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(2.0417f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(2.125f, new Vector3(12.40725f, 0f, 0.00783f), false),
                new Key(2.1667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.25f, new Vector3(0f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(2.375f, new Vector3(15f, 0f, 0f), false),
                new Key(2.4167f, new Vector3(17.5f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(22.5f, 0f, 0f), false),
                new Key(2.625f, new Vector3(24.14867f, -20.70481f, -9.00717f), false),
                new Key(2.7083f, new Vector3(24.14867f, -20.70481f, -9.00717f), false),
                new Key(2.75f, new Vector3(22.5f, 0f, 0f), false),
                new Key(2.7917f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(0, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0.6f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0.5f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0.4f, 0f), false),
                new Key(1.6667f, new Vector3(-0.01805f, -0.88303f, -0.09783f), false),
                new Key(1.7917f, new Vector3(-0.01805f, -0.88303f, -0.09783f), false),
                new Key(1.8333f, new Vector3(0f, -0.6f, 0f), false),
                new Key(2.0417f, new Vector3(0f, -0.6f, 0f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.625f, new Vector3(0f, -0.46194f, -0.19134f), false),
                new Key(2.7083f, new Vector3(0f, -0.46194f, -0.19134f), false),
                new Key(2.7917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.25f, new Vector3(-2.5f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(-5f, 0f, 0f), false),
                new Key(0.375f, new Vector3(0f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, 0f, 0f), false),
                new Key(0.6667f, new Vector3(0f, -20f, 0f), false),
                new Key(0.75f, new Vector3(0f, -20f, 0f), false),
                new Key(0.8333f, new Vector3(0f, 10f, 0f), false),
                new Key(1.0417f, new Vector3(0f, 10f, 0f), false),
                new Key(1.1667f, new Vector3(0f, 10f, 0f), false),
                new Key(1.2083f, new Vector3(0f, 27.5f, 0f), false),
                new Key(1.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, 0f, 0f), false),
                new Key(1.625f, new Vector3(0f, -2.5f, 0f), false),
                new Key(1.6667f, new Vector3(10.16381f, -16.71134f, -6.35306f), false),
                new Key(1.8333f, new Vector3(10.16381f, -16.71134f, -6.35306f), false),
                new Key(1.9167f, new Vector3(10.16381f, -16.71134f, -6.35306f), false),
                new Key(1.9583f, new Vector3(10.16381f, -16.71134f, -6.35306f), false),
                new Key(2f, new Vector3(5.16381f, -16.71134f, -6.35306f), false),
                new Key(2.0417f, new Vector3(0.16381f, -16.71134f, -6.35306f), false),
                new Key(2.0833f, new Vector3(0.15732f, -4.21139f, -6.31751f), false),
                new Key(2.125f, new Vector3(0.07901f, 5.3943f, -3.15187f), false),
                new Key(2.1667f, new Vector3(0f, 7.5f, 0f), false),
                new Key(2.2917f, new Vector3(4.53867f, 7.47675f, 0.59181f), false),
                new Key(2.3333f, new Vector3(-2.53852f, 9.99038f, -0.44067f), false),
                new Key(2.4167f, new Vector3(-12.68664f, 9.76061f, -2.18558f), false),
                new Key(2.625f, new Vector3(-15.19938f, 22.36971f, -3.52259f), false),
                new Key(2.6667f, new Vector3(-3.02173f, 22.37156f, -2.41802f), false),
                new Key(2.7083f, new Vector3(-0.52173f, 22.37156f, -2.41802f), false),
                new Key(2.75f, new Vector3(-12.40598f, -0.4674f, -1.79838f), false),
                new Key(2.8333f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(1, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.1667f, new Vector3(0f, 0.15451f, 0.47553f), false),
                new Key(0.25f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.0417f, new Vector3(0f, -0f, 0f), false),
                new Key(1.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.8333f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.9167f, new Vector3(-0.22438f, -0.82319f, -1.27252f), false),
                new Key(1.9583f, new Vector3(-0.52521f, -0.96725f, -0.32978f), false),
                new Key(2f, new Vector3(-0.52521f, -0.96725f, -0.32978f), false),
                new Key(2.0417f, new Vector3(-0.5345f, -1.16541f, -0.37206f), false),
                new Key(2.0833f, new Vector3(-0.5345f, -1.16541f, -0.37206f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.625f, new Vector3(0f, -0f, 0f), false),
                new Key(2.8333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(2, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.2917f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.375f, new Vector3(10f, 0f, 32.5f), false),
                new Key(0.4167f, new Vector3(-34.55418f, 11.73507f, 36.8361f), false),
                new Key(0.4583f, new Vector3(-82.47403f, 17.82361f, 2.17224f), false),
                new Key(0.5f, new Vector3(-85.08388f, 14.26971f, 1.99595f), false),
                new Key(0.5417f, new Vector3(-85.16266f, 13.19102f, 2.43976f), false),
                new Key(0.5833f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.75f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.8333f, new Vector3(-95.83405f, 33.18639f, -0.40081f), false),
                new Key(1.25f, new Vector3(-95.83f, 33.19f, -0.4f), false),
                new Key(1.2917f, new Vector3(-98.33f, 33.19f, -0.4f), false),
                new Key(1.5417f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(1.6667f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(1.8333f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(2f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(2.0417f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(2.1667f, new Vector3(-84.12204f, 8.95753f, 14.11779f), false),
                new Key(2.2083f, new Vector3(-84.12204f, 8.95753f, 14.11779f), false),
                new Key(2.25f, new Vector3(-93.6065f, 13.90544f, 15.98524f), false),
                new Key(2.3333f, new Vector3(-124.48661f, 66.29146f, -7.28605f), false),
                new Key(2.375f, new Vector3(-129.4866f, 66.29146f, -7.28605f), false),
                new Key(2.4167f, new Vector3(-108.91607f, 1.79762f, 20.93924f), false),
                new Key(2.5f, new Vector3(-102.18303f, 4.35881f, 17.40962f), false),
                new Key(2.5417f, new Vector3(-98.33642f, -0.70114f, 4.09322f), false),
                new Key(2.625f, new Vector3(-98.39385f, 6.71929f, 3.00137f), false),
                new Key(2.6667f, new Vector3(-98.33981f, 1.77244f, 3.7307f), false),
                new Key(2.7083f, new Vector3(-100.70987f, 3.48829f, 7.1138f), false),
                new Key(2.75f, new Vector3(-97.95f, 6.92f, 13.88f), false),
                new Key(2.7917f, new Vector3(-87.95f, 6.92f, 13.88f), false),
                new Key(2.8333f, new Vector3(-97.95f, 6.92f, 13.88f), false),
                new Key(2.875f, new Vector3(-102.95f, 6.92f, 13.88f), false),
                new Key(2.9167f, new Vector3(-76.475f, 3.46f, 6.94f), false),
                new Key(2.9583f, new Vector3(-26.475f, 3.46f, 6.94f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(2, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(0.375f, new Vector3(0f, -0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(0.75f, new Vector3(0f, -0f, 0f), false),
                new Key(0.8333f, new Vector3(0.25358f, 0.20153f, 2.21248f), false),
                new Key(1.25f, new Vector3(0.25f, 0.2f, 2.21f), false),
                new Key(1.2917f, new Vector3(0.25f, 0.2f, 2.21f), false),
                new Key(1.5417f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(1.6667f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(1.8333f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(2f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(2.0417f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(2.25f, new Vector3(-0.51f, 0.38f, 0.8f), false),
                new Key(2.3333f, new Vector3(-0.51f, 0.38f, 0.8f), false),
                new Key(2.375f, new Vector3(-0.51f, 0.38f, 0.8f), false),
                new Key(2.4167f, new Vector3(-2.14094f, -0.69619f, 1.23422f), false),
                new Key(2.4583f, new Vector3(-0.97932f, -0.38244f, 0.12884f), false),
                new Key(2.5417f, new Vector3(-1.55232f, -1.79904f, 0.37956f), false),
                new Key(2.625f, new Vector3(-1.53125f, -1.64598f, 1.41168f), false),
                new Key(2.6667f, new Vector3(-1.57256f, -1.05375f, 1.32469f), false),
                new Key(2.75f, new Vector3(-1.33f, -0.16f, 1.02f), false),
                new Key(2.7917f, new Vector3(-1.33f, -0.16f, 1.02f), false),
                new Key(2.8333f, new Vector3(-1.33f, -0.16f, 1.02f), false),
                new Key(2.875f, new Vector3(-1.33f, -0.16f, 1.02f), false),
                new Key(2.9167f, new Vector3(-0.5748f, -0.38848f, 1.45646f), false),
                new Key(2.9583f, new Vector3(-0.67f, -0.08f, 0.51f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(3, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(25f, 0f, -37.5f), false),
                new Key(0.25f, new Vector3(-21.59341f, -12.60837f, -45.69252f), false),
                new Key(0.2917f, new Vector3(-120.7755f, -5.21988f, -2.02064f), false),
                new Key(0.375f, new Vector3(-98.27419f, -1.79323f, -1.15048f), false),
                new Key(0.4167f, new Vector3(-93.27f, -1.79f, -1.15f), false),
                new Key(0.5417f, new Vector3(-93.27419f, -1.79323f, -1.15048f), false),
                new Key(0.5833f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(0.7083f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.1667f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.2083f, new Vector3(-95.75f, -2.42f, 5.97f), false),
                new Key(1.25f, new Vector3(-98.4029f, -17.39503f, 6.85104f), false),
                new Key(1.2917f, new Vector3(-101.24523f, -29.87096f, 7.69993f), false),
                new Key(1.5833f, new Vector3(-101.25f, -29.87f, 7.7f), false),
                new Key(1.6667f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(1.8333f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(1.9583f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.1667f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.2083f, new Vector3(-88.58526f, -17.10045f, 11.7676f), false),
                new Key(2.3333f, new Vector3(-88.59f, -17.1f, 11.77f), false),
                new Key(2.4167f, new Vector3(-46.59531f, -16.13694f, -3.85578f), false),
                new Key(2.5f, new Vector3(-24.5317f, -19.0214f, -13.70805f), false),
                new Key(2.8333f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(3, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.00677f, 0.76064f, 3.19059f), false),
                new Key(2.3333f, new Vector3(0.0512f, 0.76176f, 3.12882f), false),
                new Key(2.8333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(4, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.7083f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.7917f, new Vector3(5f, 0f, 0f), false),
                new Key(2.8333f, new Vector3(5f, 0f, 0f), false),
                new Key(2.875f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(4, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.7083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.7917f, new Vector3(0f, -0.09f, -0.11f), false),
                new Key(2.8333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(5, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.0417f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.25f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.3333f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.4167f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.5f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.625f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(5, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.0417f, new Vector3(0f, -0f, 0f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(2.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5f, new Vector3(0f, -0f, 0f), false),
                new Key(2.625f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            })
        }),
        new Definition(3f, true, new[]
        {
            new Channel(0, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(18f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(24f, 0f, 0f), false),
                new Key(0.375f, new Vector3(15f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.75f, new Vector3(12.5f, 0f, 0f), false),
                new Key(0.8333f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(0.9167f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.0417f, new Vector3(14.72765f, -31.63886f, -7.85085f), false),
                new Key(1.125f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2083f, new Vector3(12.40525f, -0.00044f, 0.00829f), false),
                new Key(1.2917f, new Vector3(13.92716f, 26.80536f, 6.38918f), false),
                new Key(1.625f, new Vector3(13.93f, 26.81f, 6.39f), false),
                new Key(1.7083f, new Vector3(12.40725f, 0.00444f, 0.00783f), false),
                new Key(2.0417f, new Vector3(12.40725f, 0.00444f, 0.00783f), false),
                new Key(2.125f, new Vector3(12.40725f, 0f, 0.00783f), false),
                new Key(2.25f, new Vector3(0f, 0f, 0f), false),
                new Key(2.4583f, new Vector3(0f, 0f, 0f), false),
                new Key(2.5f, new Vector3(0f, 0f, 0f), false),
                new Key(2.6667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(0, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0.6f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0.5f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0.4f, 0f), false),
                new Key(1.7083f, new Vector3(0f, -0.34f, 0f), false),
                new Key(2.0417f, new Vector3(0f, -0.34f, 0f), false),
                new Key(2.25f, new Vector3(0f, -0f, 0f), false),
                new Key(2.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5f, new Vector3(0f, -0f, 0f), false),
                new Key(2.6667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(1, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-20f, 0f, 0f), false),
                new Key(0.25f, new Vector3(-2.5f, 0f, 0f), false),
                new Key(0.2917f, new Vector3(-5f, 0f, 0f), false),
                new Key(0.375f, new Vector3(0f, 0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, 0f, 0f), false),
                new Key(0.6667f, new Vector3(0f, -20f, 0f), false),
                new Key(0.75f, new Vector3(0f, -20f, 0f), false),
                new Key(0.8333f, new Vector3(0f, 10f, 0f), false),
                new Key(1.0417f, new Vector3(0f, 10f, 0f), false),
                new Key(1.1667f, new Vector3(0f, 10f, 0f), false),
                new Key(1.2083f, new Vector3(0f, 27.5f, 0f), false),
                new Key(1.2917f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, 0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5f, new Vector3(0f, 0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, 0f, 0f), false),
                new Key(1.625f, new Vector3(0f, -2.5f, 0f), false),
                new Key(1.7083f, new Vector3(0.57f, -1.25f, 0.07f), false),
                new Key(1.75f, new Vector3(0.89798f, -18.12465f, -0.16276f), false),
                new Key(1.7917f, new Vector3(1.21328f, -21.15422f, -0.2148f), false),
                new Key(1.875f, new Vector3(1.21328f, -21.15422f, -0.2148f), false),
                new Key(2f, new Vector3(1.21328f, -21.15422f, -0.2148f), false),
                new Key(2.0417f, new Vector3(2.56546f, 0.76525f, 0.57246f), false),
                new Key(2.2917f, new Vector3(4.53867f, 7.47675f, 0.59181f), false),
                new Key(2.5f, new Vector3(4.53867f, 7.47675f, 0.59181f), false),
                new Key(2.5417f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -360f, 0f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(1, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.1667f, new Vector3(0f, 0.15451f, 0.47553f), false),
                new Key(0.25f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.0417f, new Vector3(0f, -0f, 0f), false),
                new Key(1.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.4583f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(1.625f, new Vector3(0f, -0f, 0f), false),
                new Key(1.7083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5417f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0.01f, -0.03f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(2, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.1667f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.2917f, new Vector3(-7.38733f, 1.29876f, 9.91615f), false),
                new Key(0.375f, new Vector3(10f, 0f, 32.5f), false),
                new Key(0.4167f, new Vector3(-34.55418f, 11.73507f, 36.8361f), false),
                new Key(0.4583f, new Vector3(-82.47403f, 17.82361f, 2.17224f), false),
                new Key(0.5f, new Vector3(-85.08388f, 14.26971f, 1.99595f), false),
                new Key(0.5417f, new Vector3(-85.16266f, 13.19102f, 2.43976f), false),
                new Key(0.5833f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.75f, new Vector3(-92.79f, 0.73f, 1.39f), false),
                new Key(0.8333f, new Vector3(-95.83405f, 33.18639f, -0.40081f), false),
                new Key(1.25f, new Vector3(-95.83f, 33.19f, -0.4f), false),
                new Key(1.2917f, new Vector3(-98.33f, 33.19f, -0.4f), false),
                new Key(1.5417f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(1.6667f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(1.8333f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(2f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(2.0417f, new Vector3(-56.46674f, 3.3853f, 14.45894f), false),
                new Key(2.1667f, new Vector3(0f, 0f, 0f), false),
                new Key(2.5f, new Vector3(0f, 0f, 0f), false),
                new Key(2.5417f, new Vector3(3.9f, -4.38f, 3.36f), false),
                new Key(2.9167f, new Vector3(3.9f, -4.38f, 3.36f), false),
                new Key(2.9583f, new Vector3(3.90089f, -4.3843f, 3.35549f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(2, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(0.375f, new Vector3(0f, -0f, 0f), false),
                new Key(0.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(0.75f, new Vector3(0f, -0f, 0f), false),
                new Key(0.8333f, new Vector3(0.25358f, 0.20153f, 2.21248f), false),
                new Key(1.25f, new Vector3(0.25f, 0.2f, 2.21f), false),
                new Key(1.2917f, new Vector3(0.25f, 0.2f, 2.21f), false),
                new Key(1.5417f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(1.6667f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(1.8333f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(2f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(2.0417f, new Vector3(-0.26323f, 1.46323f, 0.66566f), false),
                new Key(2.1667f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5f, new Vector3(0f, -0f, 0f), false),
                new Key(2.5417f, new Vector3(-0.46f, 0.88f, -0.3f), false),
                new Key(2.9167f, new Vector3(-0.46f, 0.88f, -0.3f), false),
                new Key(2.9583f, new Vector3(-0.46f, -0.1159f, -0.30086f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(3, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(-2.5f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(25f, 0f, -37.5f), false),
                new Key(0.25f, new Vector3(-21.59341f, -12.60837f, -45.69252f), false),
                new Key(0.2917f, new Vector3(-120.7755f, -5.21988f, -2.02064f), false),
                new Key(0.375f, new Vector3(-98.27419f, -1.79323f, -1.15048f), false),
                new Key(0.4167f, new Vector3(-93.27f, -1.79f, -1.15f), false),
                new Key(0.5417f, new Vector3(-93.27419f, -1.79323f, -1.15048f), false),
                new Key(0.5833f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(0.7083f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.1667f, new Vector3(-93.55693f, -22.3224f, 3.64383f), false),
                new Key(1.2083f, new Vector3(-95.75f, -2.42f, 5.97f), false),
                new Key(1.25f, new Vector3(-98.4029f, -17.39503f, 6.85104f), false),
                new Key(1.2917f, new Vector3(-101.24523f, -29.87096f, 7.69993f), false),
                new Key(1.5833f, new Vector3(-101.25f, -29.87f, 7.7f), false),
                new Key(1.6667f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(1.8333f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.0833f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.1667f, new Vector3(-88.17772f, -42.09094f, 10.96195f), false),
                new Key(2.2083f, new Vector3(-88.58526f, -17.10045f, 11.7676f), false),
                new Key(2.3333f, new Vector3(-88.59f, -17.1f, 11.77f), false),
                new Key(2.4167f, new Vector3(-46.59531f, -16.13694f, -3.85578f), false),
                new Key(2.4583f, new Vector3(-24.5317f, -19.0214f, -13.70805f), false),
                new Key(2.5f, new Vector3(-24.5317f, -19.0214f, -13.70805f), false),
                new Key(2.5417f, new Vector3(2.41f, -0.65f, -5.01f), false),
                new Key(2.9167f, new Vector3(2.41f, -0.65f, -5.01f), false),
                new Key(2.9583f, new Vector3(2.41492f, -0.64686f, -5.01363f), false),
                new Key(3f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(3, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(0.4167f, new Vector3(0f, -0f, 0f), false),
                new Key(1.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(1.5833f, new Vector3(0f, -0f, 0f), false),
                new Key(1.6667f, new Vector3(-0.00677f, 0.76064f, 3.19059f), false),
                new Key(2.3333f, new Vector3(0.0512f, 0.76176f, 3.12882f), false),
                new Key(2.4583f, new Vector3(0.03f, 0.51f, 2.09f), false),
                new Key(2.5f, new Vector3(0.03f, 0.51f, 2.09f), false),
                new Key(2.5417f, new Vector3(0.03f, 1.28f, -0.07f), false),
                new Key(2.9167f, new Vector3(0.03f, 1.28f, -0.07f), false),
                new Key(2.9583f, new Vector3(0.03f, 0.28229f, -0.07133f), false),
                new Key(3f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(4, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(7.5f, 0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(4, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            }),
            new Channel(5, Target.Rotation, new[]
            {
                new Key(0f, new Vector3(0f, 0f, 0f), false),
                new Key(0.125f, new Vector3(0f, 0f, 0f), false),
                new Key(0.2083f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.0417f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.2917f, new Vector3(-10f, 0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, 0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, 0f, 0f), false)
            }),
            new Channel(5, Target.Position, new[]
            {
                new Key(0f, new Vector3(0f, -0f, 0f), false),
                new Key(0.125f, new Vector3(0f, -0f, 0f), false),
                new Key(0.2083f, new Vector3(0f, -0f, 0f), false),
                new Key(2.0417f, new Vector3(0f, -0f, 0f), false),
                new Key(2.2917f, new Vector3(0f, -0f, 0f), false),
                new Key(2.3333f, new Vector3(0f, -0f, 0f), false),
                new Key(2.9583f, new Vector3(0f, -0f, 0f), false)
            })
        })
    };
}
