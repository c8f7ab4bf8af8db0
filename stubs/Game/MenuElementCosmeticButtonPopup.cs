// Stand-in for the game's MenuElementCosmeticButtonPopup: the cosmetics toolbar popup.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MenuElementCosmeticButtonPopup : MonoBehaviour
{
    public GameObject mainBgObj, toggleButton, dropdownObj;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (dropdownObj) dropdownObj.SetActive(false); }
}
