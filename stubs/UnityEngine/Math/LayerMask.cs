// Stand-in for the engine's LayerMask: a bit mask of layers with a small table of layer names.
using System;

namespace UnityEngine;

public partial struct LayerMask
{
    /// <summary>
    /// Names come from this fixed table, not from the project's layer settings as in Unity.
    /// </summary>
    public static readonly string[] LayerNames = MakeNames();
    static string[] MakeNames()
    {
        string[] n = new string[32];
        n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
        n[8] = "PhysGrabObject"; n[9] = "Enemy"; n[10] = "RoomVolume"; n[11] = "Other";
        return n;
    }

    int m_Mask;
    public int value { get => m_Mask; set => m_Mask = value; }
    public static implicit operator int(LayerMask m) => m.m_Mask;
    public static implicit operator LayerMask(int i) => new() { m_Mask = i };

    public static int NameToLayer(string layerName) => Array.IndexOf(LayerNames, layerName);
    public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? LayerNames[layer] ?? "" : "";
    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
        return mask;
    }
}
