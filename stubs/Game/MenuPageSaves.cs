// Stand-in for the game's MenuPageSaves: the save list's headers and default info panel.
using TMPro;
using UnityEngine;

public partial class MenuPageSaves : MonoBehaviour
{
    public TextMeshProUGUI gameModeHeader, saveFileHeader;
    public GameObject saveInfoDefault;
}
