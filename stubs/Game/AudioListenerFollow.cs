// Stand-in for the game's AudioListenerFollow: the object carrying the audio listener.
using UnityEngine;

public partial class AudioListenerFollow : MonoBehaviour
{
    void Update() { if (Camera.main) transform.position = Camera.main.transform.position; }
}
