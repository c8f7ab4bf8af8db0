// Stand-in for the game's MapLayer: the parent of one floor's map geometry.
using UnityEngine;

public partial class MapLayer : MonoBehaviour
{
    public int layer;
}
