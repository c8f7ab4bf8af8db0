// Stand-in for the game's EnemyValuable: the valuable an enemy drops, with its Halloween visuals.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyValuable : MonoBehaviour
{
    public bool halloween;

    void Start() { HalloweenVisualsSetup(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void HalloweenVisualsSetup() { halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween; }
}
