// Stand-in for the game's MainMenuOpen: present while the main-menu level is open.
using UnityEngine;

public partial class MainMenuOpen : MonoBehaviour
{
    public static MainMenuOpen instance;

    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }
}
