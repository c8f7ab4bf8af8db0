// Stand-in for the game's MenuScrollBox: a scroll area with its bar and handle.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MenuScrollBox : MonoBehaviour
{
    public GameObject scrollBar;
    public Transform scrollHandle;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (scrollHandle) scrollHandle.localPosition = Vector3.zero; }
}
