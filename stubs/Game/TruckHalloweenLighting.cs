// Stand-in for the game's TruckHalloweenLighting: the Halloween sky with its moon texture.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class TruckHalloweenLighting : MonoBehaviour
{
    public Material skyMaterial;
    private Material runtimeSkyMaterial;

    void Start() { if (GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween) SkyEnable(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SkyEnable()
    {
        if (!runtimeSkyMaterial && skyMaterial) runtimeSkyMaterial = new Material(skyMaterial) { name = skyMaterial.name + " (Runtime)" };
    }
}
