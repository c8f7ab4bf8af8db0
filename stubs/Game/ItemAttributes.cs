// Stand-in for the game's ItemAttributes: an item instance's asset and inventory icon.
using UnityEngine;

public partial class ItemAttributes : MonoBehaviour
{
    public Item item;
    public Sprite icon;

    void Start() { if (ItemManager.instance && !ItemManager.instance.spawnedItems.Contains(this)) ItemManager.instance.spawnedItems.Add(this); }
}
