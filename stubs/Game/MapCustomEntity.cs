// Stand-in for the game's MapCustomEntity: a custom marker on the map that follows its parent.
using UnityEngine;

public partial class MapCustomEntity : MonoBehaviour
{
    public Transform Parent;

    private void Update() { if (!Parent) Destroy(gameObject); }
}
