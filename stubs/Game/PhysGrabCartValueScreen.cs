// Stand-in for the game's cart value screen: the text showing the cart's haul.
using TMPro;
using UnityEngine;

public partial class PhysGrabCartValueScreen : MonoBehaviour
{
    public TextMeshPro displayText;
}
