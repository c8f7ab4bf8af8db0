// Stand-in for the game's Item asset: a shop item and its prefab.
using UnityEngine;

public partial class Item : ScriptableObject
{
    public string itemName = "";
    public bool physicalItem = true;
    public PrefabRef prefab;
    public Quaternion spawnRotationOffset = Quaternion.identity;
}
