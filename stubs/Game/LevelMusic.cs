// Stand-in for the game's LevelMusic: the level's music player.
using UnityEngine;

public partial class LevelMusic : MonoBehaviour
{
    public static LevelMusic instance;

    void Awake() { instance = this; }
}
