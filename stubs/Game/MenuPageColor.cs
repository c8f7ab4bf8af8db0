// Stand-in for the game's MenuPageColor: marks the colour-picker page.
using UnityEngine;

public partial class MenuPageColor : MonoBehaviour { }
