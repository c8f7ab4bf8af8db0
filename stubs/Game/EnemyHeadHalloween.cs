// Stand-in for the game's EnemyHeadHalloween: the head enemy's Halloween decoration.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyHeadHalloween : MonoBehaviour
{
    public GameObject decoration;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { if (decoration) decoration.SetActive(GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween); }
}
