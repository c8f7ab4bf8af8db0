// Stand-in for the game's MenuElementSaveFile: a save file entry.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuElementSaveFile : MonoBehaviour
{
    public TextMeshProUGUI saveFileHeader;
    public string saveFileName = "SAVE 1";

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (saveFileHeader) saveFileHeader.text = saveFileName; }
}
