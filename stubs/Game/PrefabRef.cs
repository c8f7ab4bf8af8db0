// Stand-in for the game's PrefabRef: a named reference to a spawnable prefab.
using UnityEngine;

public partial class PrefabRef
{
    public string PrefabName;
    public string ResourcePath;
    public GameObject prefab;

    public GameObject Prefab => prefab;

    public bool IsValid() => !string.IsNullOrEmpty(ResourcePath) && prefab;
}
