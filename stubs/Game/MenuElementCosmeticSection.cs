// Stand-in for the game's MenuElementCosmeticSection: a cosmetics section header.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuElementCosmeticSection : MonoBehaviour
{
    public TextMeshProUGUI headerText;
    public string header = "HATS";

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (headerText) headerText.text = header; }
}
