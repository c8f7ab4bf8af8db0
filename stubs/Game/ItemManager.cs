// Stand-in for the game's ItemManager: the items spawned in the current level.
using System.Collections.Generic;
using UnityEngine;

public partial class ItemManager : MonoBehaviour
{
    public static ItemManager instance;
    public List<ItemAttributes> spawnedItems = new List<ItemAttributes>();

    void Awake() { instance = this; }
}
