// Stand-in for the game's MenuPageLobby: the lobby page's customize button.
using UnityEngine;

public partial class MenuPageLobby : MonoBehaviour
{
    public MenuButton customizeButton;
}
