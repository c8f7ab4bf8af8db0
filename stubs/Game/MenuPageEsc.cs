// Stand-in for the game's MenuPageEsc: the pause page's customize button.
using UnityEngine;

public partial class MenuPageEsc : MonoBehaviour
{
    public MenuButton customizeButton;
}
