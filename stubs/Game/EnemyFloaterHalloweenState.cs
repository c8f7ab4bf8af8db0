// Stand-in for the game's EnemyFloaterHalloweenState: the floater enemy's Halloween state.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyFloaterHalloweenState : MonoBehaviour
{
    public bool halloween;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween; }
}
