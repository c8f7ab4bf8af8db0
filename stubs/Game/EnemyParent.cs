// Stand-in for the game's EnemyParent: the root of an enemy, which spawns (activates and heals) and despawns it.
using UnityEngine;

public partial class EnemyParent : MonoBehaviour
{
    public string enemyName;
    public GameObject EnableObject;
    public LevelPoint firstSpawnPoint;
    public bool firstSpawnPointUsed;
    public float spawnedTimerPause;

    public void SpawnedTimerPause(float _time) => spawnedTimerPause = _time;

    internal void Spawn()
    {
        if (!gameObject.activeSelf) gameObject.SetActive(true);
        if (firstSpawnPoint && !firstSpawnPointUsed) { transform.position = firstSpawnPoint.transform.position; firstSpawnPointUsed = true; }
        if (EnableObject) EnableObject.SetActive(true);
        foreach (var health in GetComponentsInChildren<EnemyHealth>(true)) health.OnSpawn();
    }

    public void Despawn()
    {
        if (EnableObject) EnableObject.SetActive(false);
    }
}
