// Stand-in for the game's MenuElementButtonCosmeticCategory: a category button painted with its background colour.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class MenuElementButtonCosmeticCategory : MonoBehaviour
{
    public RawImage bg;
    public Color32 bgColorMain = new Color32(255, 140, 0, 255);

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { if (bg) bg.color = bgColorMain; }
}
