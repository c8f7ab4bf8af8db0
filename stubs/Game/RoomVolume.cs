// Stand-in for the game's RoomVolume: a room's trigger volume, module and reverb.
using UnityEngine;

public partial class RoomVolume : MonoBehaviour
{
    public Module Module;
    public ReverbPreset ReverbPreset;
}
