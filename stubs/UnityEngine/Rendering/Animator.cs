// Stand-in for the engine's Animator: a plain state holder (parameters, current state name hash and normalized time set by Play or the host); nothing animates.
using System.Collections.Generic;

namespace UnityEngine;

public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

public partial class Animator : Behaviour
{
    Dictionary<int, float> parameters = new();
    int state;
    float time, length = 1f;

    public float speed { get; set; } = 1f;
    public bool applyRootMotion { get; set; }
    public AnimatorCullingMode cullingMode { get; set; }

    protected override void OnCloned() => parameters = new(parameters);

    public static int StringToHash(string name)
    {
        uint h = 2166136261;
        foreach (char c in name ?? "") h = (h ^ c) * 16777619;
        return (int)h;
    }

    public bool GetBool(string name) => GetFloat(name) != 0f;
    public void SetBool(string name, bool value) => SetFloat(name, value ? 1f : 0f);
    /// <summary>
    /// Unknown names read as 0 or false without the warning Unity logs, and all parameter types
    /// share one float store.
    /// </summary>
    public float GetFloat(string name) => parameters.TryGetValue(StringToHash(name), out var v) ? v : 0f;
    public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
    public int GetInteger(string name) => (int)GetFloat(name);
    public void SetInteger(string name, int value) => SetFloat(name, value);
    /// <summary>
    /// Stays set until reset, since nothing consumes it here, unlike Unity.
    /// </summary>
    public void SetTrigger(string name) => SetBool(name, true);
    public void ResetTrigger(string name) => SetBool(name, false);

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
    /// <summary>
    /// layer is ignored here.
    /// </summary>
    public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
    {
        if (!float.IsNegativeInfinity(normalizedTime)) time = normalizedTime;
        else if (stateNameHash != state) time = 0f;
        state = stateNameHash;
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new(state, time, length, speed);
    /// <summary>
    /// Always false, as nothing transitions here.
    /// </summary>
    public bool IsInTransition(int layerIndex) => false;

    // Host-facing: sets the current state as the game's animation would have reached it.
    public void SetCurrentState(string stateName, float normalizedTime, float stateLength = 1f) { state = StringToHash(stateName); time = normalizedTime; length = stateLength; }
}

public struct AnimatorStateInfo
{
    readonly int hash;
    readonly float time, len, spd;

    internal AnimatorStateInfo(int hash, float time, float length, float speed) { this.hash = hash; this.time = time; len = length; spd = speed; }

    public bool IsName(string name) => Animator.StringToHash(name) == hash;
    public int shortNameHash => hash;
    public int fullPathHash => hash;
    public float normalizedTime => time;
    public float length => len;
    public float speed => spd;
}
