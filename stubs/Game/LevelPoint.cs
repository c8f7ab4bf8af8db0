// Stand-in for the game's LevelPoint: a navigation point of the level path.
using System.Collections.Generic;
using UnityEngine;

public partial class LevelPoint : MonoBehaviour
{
    public RoomVolume Room;
    public List<LevelPoint> ConnectedPoints = new List<LevelPoint>();
}
