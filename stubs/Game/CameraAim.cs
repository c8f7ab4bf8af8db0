// Stand-in for the game's CameraAim: the player's view aim, which can be held still.
using UnityEngine;

public partial class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;
    public bool aimStopped;

    void Awake() { Instance = this; }
    void LateUpdate() { aimStopped = false; }

    public void OverrideAimStop() { aimStopped = true; }
}
