// Stand-in for the game's MenuPageSettingsControls: marks the controls settings page.
using UnityEngine;

public partial class MenuPageSettingsControls : MonoBehaviour { }
