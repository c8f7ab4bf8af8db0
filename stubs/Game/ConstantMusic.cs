// Stand-in for the game's ConstantMusic: the persistent music player.
using UnityEngine;

public partial class ConstantMusic : MonoBehaviour
{
    public static ConstantMusic instance;

    void Awake() { instance = this; }
}
