// Stand-in for the game's ItemWalkieTalkie: one radio of a walkie-talkie pair.
using UnityEngine;

public partial class ItemWalkieTalkie : MonoBehaviour
{
}
