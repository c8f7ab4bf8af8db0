// Stand-in for the game's MenuPlayerHead: marks the player head shown in menus.
using UnityEngine;

public partial class MenuPlayerHead : MonoBehaviour { }
