// Stand-in for the game's MenuPage: a menu page with its header.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class MenuPage : MonoBehaviour
{
    public TextMeshProUGUI menuHeader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (MenuManager.instance) MenuManager.instance.currentMenuPage = this; }
}
