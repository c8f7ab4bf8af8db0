// Stand-in for the game's ItemBattery: an item's charge.
using UnityEngine;

public partial class ItemBattery : MonoBehaviour
{
    public float batteryLife = 100f;

    public void SetBatteryLife(int _batteryLife) { batteryLife = _batteryLife; }
}
