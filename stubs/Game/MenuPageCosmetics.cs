// Stand-in for the game's MenuPageCosmetics: the cosmetics page's top divider.
using UnityEngine;

public partial class MenuPageCosmetics : MonoBehaviour
{
    public Transform topDivider;
}
