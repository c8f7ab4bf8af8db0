// Stand-in for the game's MenuElementRegion: a server region entry.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuElementRegion : MonoBehaviour
{
    public TextMeshProUGUI textName;
    public string regionCode = "eu", regionName = "Europe";

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (textName) textName.text = regionName; }
}
