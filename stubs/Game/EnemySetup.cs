// Stand-in for the game's EnemySetup: a named enemy asset listing the prefabs one spawn creates.
using System.Collections.Generic;
using UnityEngine;

public partial class EnemySetup : ScriptableObject
{
    public List<GameObject> spawnObjects = new List<GameObject>();
}
