// Stand-in for the game's MenuBigSettingText: marks a setting's value text.
using UnityEngine;

public partial class MenuBigSettingText : MonoBehaviour { }
