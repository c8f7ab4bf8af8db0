// Stand-in for the game's MenuElementCosmeticHighlight: marks a cosmetic highlight.
using UnityEngine;

public partial class MenuElementCosmeticHighlight : MonoBehaviour { }
