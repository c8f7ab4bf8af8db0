// Stand-in for the game's EnemyFloater: the floater enemy and its Halloween look.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyFloater : MonoBehaviour
{
    public bool halloween;

    void Awake() { HalloweenAwake(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void HalloweenAwake() { halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween; }
}
