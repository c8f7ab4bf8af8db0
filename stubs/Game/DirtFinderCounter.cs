// Stand-in for the game's DirtFinderCounter: the map tool's player counter readout.
using TMPro;
using UnityEngine;

public partial class DirtFinderCounter : MonoBehaviour
{
    public TextMeshPro NumberText;

    private void Update()
    {
        if (NumberText && GameDirector.instance) NumberText.text = GameDirector.instance.PlayerList.Count.ToString();
    }
}
