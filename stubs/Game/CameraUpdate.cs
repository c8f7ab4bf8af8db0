// Stand-in for the game's CameraUpdate: renders its cameras at a throttled rate.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CameraUpdate : MonoBehaviour
{
    public List<Camera> cams = new List<Camera>();
    public float updateRate = 0.25f;
    private float updateTimer;
    public int renderCount;

    private void Start() { foreach (var cam in cams) if (cam) cam.enabled = false; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        updateTimer -= Time.deltaTime;
        if (updateTimer > 0f) return;
        updateTimer = updateRate;
        foreach (var cam in cams) if (cam) cam.Render();
        renderCount++;
    }
}
