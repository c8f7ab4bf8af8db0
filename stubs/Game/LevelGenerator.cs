// Stand-in for the game's LevelGenerator: builds the current level's start room in a coroutine (with Halloween towers at its
// extraction points during the event), bakes its navmesh, spawns enemies.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.AI.Navigation;
using UnityEngine;

public partial class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public GameObject LevelParent, EnemyParent;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();

    void Awake() { Instance = this; }
    void Start() { StartCoroutine(Generate()); }
    void OnDestroy() { if (Instance == this) Instance = null; }

    IEnumerator Generate()
    {
        Generated = false;
        yield return StartRoomGeneration();
        NavMeshSurface surface = LevelParent.AddComponent<NavMeshSurface>();
        surface.collectObjects = CollectObjects.Children;
        surface.BuildNavMesh();
        yield return null;
        GenerateDone();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    IEnumerator StartRoomGeneration()
    {
        Level level = RunManager.instance.levelCurrent;
        GameObject room = Instantiate(level.StartRooms[0].Prefab, Vector3.zero, Quaternion.identity);
        room.transform.SetParent(LevelParent.transform, true);
        LevelPathPoints.AddRange(room.GetComponentsInChildren<LevelPoint>(true));
        RoundDirector round = RoundDirector.instance;
        round.extractionPointList.Clear();
        bool halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween;
        foreach (ExtractionPoint point in room.GetComponentsInChildren<ExtractionPoint>(true))
        {
            round.extractionPointList.Add(point.gameObject);
            if (halloween) GameWorld.SpawnHalloweenTower(point.transform.position + Vector3.up * 3f).transform.SetParent(point.transform, true);
        }
        round.extractionPoints = round.extractionPointList.Count;
        round.currentHaul = 0; round.allExtractionPointsCompleted = false;
        if (round.extractionHaulGoal <= 0) round.extractionHaulGoal = 1000;
        yield return null;
    }

    void GenerateDone()
    {
        Generated = true;
        GenerateDoneApply();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void GenerateDoneApply()
    {
        RunManager run = RunManager.instance;
        if (run.levelCurrent == run.levelMainMenu) { GameWorld.MainMenuReady(); return; }
        Transform truck = LevelParent.GetComponentInChildren<StartRoom>().transform.Find("Truck");
        if (PlayerAvatar.instance) PlayerAvatar.instance.Spawn(truck ? truck.position + Vector3.up : Vector3.up, Quaternion.identity, false);
        if (GameDirector.instance) GameDirector.instance.currentState = GameDirector.gameState.Main;
    }

    public void EnemySpawn(EnemySetup enemySetup, Vector3 position)
    {
        foreach (GameObject prefab in enemySetup.spawnObjects)
        {
            GameObject enemy = Instantiate(prefab, position, Quaternion.identity);
            enemy.transform.SetParent(EnemyParent.transform, true);
            enemy.SetActive(true);
            EnemyDirector.instance.enemiesSpawned.AddRange(enemy.GetComponentsInChildren<EnemyParent>(true));
        }
    }
}
