// Stand-in for the game's PlayerController: the local player's movement state and stamina.
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;
    public float EnergySprintDrain = 1f;
    public bool DebugEnergy;
    public bool sprinting;
    public float InputDisableTimer;
    public float OverrideDisableTurnTimer;

    private void Awake() => instance = this;

    private void Update()
    {
        if (InputDisableTimer > 0f) InputDisableTimer -= Time.deltaTime;
        if (OverrideDisableTurnTimer > 0f) OverrideDisableTurnTimer -= Time.deltaTime;
        if (DebugEnergy) EnergyCurrent = EnergyStart;
        else if (sprinting) EnergyCurrent = Mathf.Max(0f, EnergyCurrent - EnergySprintDrain * Time.deltaTime);
        else EnergyCurrent = Mathf.Min(EnergyStart, EnergyCurrent + Time.deltaTime);
    }

    public void InputDisable(float time) => InputDisableTimer = Mathf.Max(InputDisableTimer, time);

    public void OverrideDisableTurn(float time, bool resetRotation) => OverrideDisableTurnTimer = Mathf.Max(OverrideDisableTurnTimer, time);

    private void OnDestroy() { if (instance == this) instance = null; }
}
