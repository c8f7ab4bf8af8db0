// Stand-in for the game's EnemyDirector: the enemy setups by difficulty and the spawned enemies.
using System.Collections.Generic;
using UnityEngine;

public partial class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty2 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty3 = new List<EnemySetup>();
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();

    void Awake() { instance = this; }
}
