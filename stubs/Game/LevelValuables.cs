// Stand-in for the game's LevelValuables: a level's valuable prefab lists by size.
using System.Collections.Generic;
using UnityEngine;

public partial class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny = new List<PrefabRef>();
    public List<PrefabRef> small = new List<PrefabRef>();
    public List<PrefabRef> medium = new List<PrefabRef>();
    public List<PrefabRef> big = new List<PrefabRef>();
    public List<PrefabRef> wide = new List<PrefabRef>();
    public List<PrefabRef> tall = new List<PrefabRef>();
    public List<PrefabRef> veryTall = new List<PrefabRef>();
}
