// Stand-in for the game's FlashlightController: the avatar's flashlight and its hide flag.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class FlashlightController : MonoBehaviour
{
    public PlayerAvatar PlayerAvatar;
    public MeshRenderer mesh;
    public MeshRenderer meshShadows;
    public Light spotlight;
    public bool hideFlashlight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        bool show = !hideFlashlight;
        if (mesh) mesh.enabled = show;
        if (meshShadows) meshShadows.enabled = show;
        if (spotlight) spotlight.enabled = show;
    }
}
