// Stand-in for the game's MenuPageSettingsGamepad: marks the gamepad settings page.
using UnityEngine;

public partial class MenuPageSettingsGamepad : MonoBehaviour { }
