// Stand-in for the game's ItemCartLaserBuildupMeter: marks a cart laser's build-up meter (a renderer and a light below it).
using UnityEngine;

public partial class ItemCartLaserBuildupMeter : MonoBehaviour
{
}
