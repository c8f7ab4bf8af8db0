// Stand-in for the game's RunManager: the run's levels, the current level, progress and the level change.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public List<Level> levels = new List<Level>();
    public Level levelCurrent;
    public Level levelShop;
    public Level levelLobby;
    public Level levelArena;

    private void Awake() => instance = this;

    public enum ChangeLevelType { Normal, MainMenu, Recording }
    public Level levelMainMenu, levelRecording;
    public int levelsCompleted, loadLevel, saveLevel;
    public bool restarting;

    public void ResetProgress()
    {
        levelsCompleted = 0; loadLevel = 0; saveLevel = 0;
        if (StatsManager.instance) StatsManager.instance.runStats.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType)
    {
        if (_completedLevel) levelsCompleted++;
        levelCurrent = _changeLevelType switch
        {
            ChangeLevelType.MainMenu => levelMainMenu,
            ChangeLevelType.Recording => levelRecording,
            _ => levels.Count > 0 ? levels[levelsCompleted % levels.Count] : levelRecording
        };
        saveLevel = levelsCompleted;
        if (LevelGenerator.Instance) Destroy(LevelGenerator.Instance.gameObject);
        foreach (PhysGrabObject spawned in FindObjectsOfType<PhysGrabObject>()) if (!spawned.transform.parent) Destroy(spawned.gameObject);
        foreach (EnemyParent spawned in FindObjectsOfType<EnemyParent>()) if (!spawned.transform.parent) Destroy(spawned.gameObject);
        if (EnemyDirector.instance) EnemyDirector.instance.enemiesSpawned.Clear();
        if (GameDirector.instance) GameDirector.instance.currentState = GameDirector.gameState.Load;
        GameWorld.BuildLevelGenerator();
        SceneManager.LoadScene(levelCurrent.name);
    }
}
