// Stand-in for the game's MenuPagePassword: the password field with its show and copy controls.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public partial class MenuPagePassword : MonoBehaviour
{
    public GameObject passwordInput, showUI, copyUI;
    public RawImage showImage;
    public bool show;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { show = false; }
}
