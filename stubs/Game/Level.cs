// Stand-in for the game's Level: a level asset and its valuable presets.
using System.Collections.Generic;
using UnityEngine;

public partial class Level : ScriptableObject
{
    public List<PrefabRef> StartRooms = new List<PrefabRef>();
    public List<LevelValuables> ValuablePresets = new List<LevelValuables>();
}
