// Stand-in for the game's AssetManager: shared UI colours.
using UnityEngine;

public partial class AssetManager : MonoBehaviour
{
    public static AssetManager instance;
    public Color colorYellow = new Color(1f, .85f, 0f);

    void Awake() { instance = this; }
}
