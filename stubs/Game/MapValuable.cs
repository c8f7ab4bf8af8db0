// Stand-in for the game's MapValuable: a valuable's marker on the map.
using UnityEngine;

public partial class MapValuable : MonoBehaviour
{
    public ValuableObject target;

    private void Update() { if (!target) Destroy(gameObject); }
}
