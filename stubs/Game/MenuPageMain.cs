// Stand-in for the game's MenuPageMain: the main menu page's customize button, title and left column.
using TMPro;
using UnityEngine;

public partial class MenuPageMain : MonoBehaviour
{
    public static MenuPageMain instance;
    public MenuButton customizeButton;
    public TextMeshProUGUI marketingTitleText;
    public RectTransform rectTransformLeft;

    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }
}
