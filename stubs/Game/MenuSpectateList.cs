// Stand-in for the game's MenuSpectateList: the spectator list label.
using TMPro;
using UnityEngine;

public partial class MenuSpectateList : SemiUI
{
    public TextMeshProUGUI uiText;
}
