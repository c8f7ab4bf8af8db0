// Stand-in for the game's StatsManager: the item dictionary, run stats and the save-file methods.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, int> runStats = new Dictionary<string, int>();
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
    public Dictionary<string, string> playerNames = new Dictionary<string, string>();
    public List<string> saveFiles = new List<string>();
    public string saveFileCurrent = "";
    public int savesWritten;

    void Awake() { instance = this; }

    public void SaveFileCreate(string _saveFileName, bool _backup)
    {
        saveFileCurrent = _saveFileName;
        runStats.Clear();
        itemsPurchased.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame(string _fileName)
    {
        saveFileCurrent = _fileName;
        SaveFileSave();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveFileSave()
    {
        if (!saveFiles.Contains(saveFileCurrent)) saveFiles.Add(saveFileCurrent);
        savesWritten++;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveFileDelete(string _saveFileName) { saveFiles.Remove(_saveFileName); }
}
