// Stand-in for the game's SemiFunc helpers of the level flow: single-player selection and UI click input.
using System.Runtime.CompilerServices;
using UnityEngine;

public static partial class SemiFunc
{
    public static void MainMenuSetSingleplayer() { if (GameManager.instance) GameManager.instance.gameMode = 0; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool InputUIClick() => Input.GetMouseButtonDown(0);
}
