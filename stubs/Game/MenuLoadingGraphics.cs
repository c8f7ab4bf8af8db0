// Stand-in for the game's MenuLoadingGraphics: the loading circle and hourglass.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MenuLoadingGraphics : MonoBehaviour
{
    public Transform loadingCircle, loadingHourglass;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { if (loadingCircle) loadingCircle.localRotation = Quaternion.identity; }
}
