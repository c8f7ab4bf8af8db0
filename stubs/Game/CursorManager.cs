// Stand-in for the game's CursorManager: timed cursor unlock.
using UnityEngine;

public partial class CursorManager : MonoBehaviour
{
    public static CursorManager instance;
    public float unlockTimer;

    void Awake() { instance = this; }
    void Update() { if (unlockTimer > 0) unlockTimer -= Time.deltaTime; }

    public void Unlock(float _time) { unlockTimer = Mathf.Max(unlockTimer, _time); }
}
