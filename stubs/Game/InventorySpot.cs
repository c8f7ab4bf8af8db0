// Stand-in for the game's InventorySpot: an inventory slot holding an item and showing its icon.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class InventorySpot : MonoBehaviour
{
    public ItemAttributes CurrentItem;
    public Sprite currentEmoji;

    public bool IsOccupied() => CurrentItem;

    public void EquipItem(ItemAttributes _item) { CurrentItem = _item; UpdateUI(); }

    public void UpdateUI()
    {
        if (IsOccupied()) SetEmoji(CurrentItem.GetComponent<ItemAttributes>().icon);
        else SetEmoji(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetEmoji(Sprite emoji)
    {
        currentEmoji = emoji;
    }
}
