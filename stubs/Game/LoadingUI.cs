// Stand-in for the game's LoadingUI: the loading screen's level number.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class LoadingUI : MonoBehaviour
{
    public TextMeshProUGUI levelNumberText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (levelNumberText && RunManager.instance) levelNumberText.text = "LEVEL " + (RunManager.instance.levelsCompleted + 1); }
}
