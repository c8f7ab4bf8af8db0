// Stand-in for the game's ExtractionHalloweenTower: shows the approving or disapproving moon on its screen.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ExtractionHalloweenTower : MonoBehaviour
{
    public Texture2D approvedMoonTexture, disapprovedMoonTexture;
    public MeshRenderer moonRenderer;
    public bool approved = true;

    void Start() { MoonSetup(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoonSetup()
    {
        if (moonRenderer && moonRenderer.sharedMaterial) moonRenderer.sharedMaterial.mainTexture = approved ? approvedMoonTexture : disapprovedMoonTexture;
    }
}
