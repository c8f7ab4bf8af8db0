// Stand-in for the game's StatsUI: the HUD's upgrades list.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class StatsUI : MonoBehaviour
{
    public TextMeshProUGUI Text;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { Text = GetComponent<TextMeshProUGUI>(); }
}
