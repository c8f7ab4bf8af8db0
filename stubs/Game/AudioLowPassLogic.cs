// Stand-in for the game's AudioLowPassLogic: the playback gain a one-shot source was given.
using UnityEngine;

public partial class AudioLowPassLogic : MonoBehaviour
{
    public float Volume = 1f;
}
