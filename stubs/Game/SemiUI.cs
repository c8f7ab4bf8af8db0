// Stand-in for the game's SemiUI: base of HUD elements that show and hide.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SemiUI : MonoBehaviour
{
    public bool shown = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void Start() { shown = true; }
}
