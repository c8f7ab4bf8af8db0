// Stand-in for the game's MenuTwoOptions: an on/off toggle with its sliding box.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MenuTwoOptions : MonoBehaviour
{
    public Transform optionsBoxBehind, optionsBox;
    public bool option;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (optionsBox) optionsBox.localPosition = new Vector3(option ? 50f : -50f, 0f, 0f); }
}
