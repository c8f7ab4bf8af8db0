// Stand-in for the game's MenuButtonColor: marks a colour swatch button.
using UnityEngine;

public partial class MenuButtonColor : MonoBehaviour { }
