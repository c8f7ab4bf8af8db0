// Stand-in for the game's SplashScreenUI: the studio splash image and the warning notice.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SplashScreenUI : MonoBehaviour
{
    public static SplashScreenUI instance;
    public RectTransform semiworkTransform, warningTransform;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { instance = this; }
}
