// Stand-in for the game's EnemyUpscreamAnim: the upscream enemy's animation sounds.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyUpscreamAnim : MonoBehaviour
{
    public bool halloweenAttack;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SfxAttack() { halloweenAttack = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween; }
}
