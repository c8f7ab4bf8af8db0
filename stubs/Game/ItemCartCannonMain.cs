// Stand-in for the game's ItemCartCannonMain: the cart cannon's state cycle, main light and powered emission.
using UnityEngine;

public partial class ItemCartCannonMain : MonoBehaviour
{
    public enum state { Idle, Buildup, Shoot }
    private state stateCurrent;
    public MeshRenderer mainMesh;
    public Color mainOnColor = new Color(1f, 0.3f, 0.1f);
    public Light mainLight;
    public float buildupTime = 1f, shootTime = 2f;
    private float stateTimer;

    public state StateCurrent => stateCurrent;

    public void Shoot()
    {
        if (stateCurrent != state.Idle) return;
        stateCurrent = state.Buildup;
        stateTimer = buildupTime;
    }

    private void Update()
    {
        if (stateCurrent != state.Idle && (stateTimer -= Time.deltaTime) <= 0f)
        {
            stateCurrent = stateCurrent == state.Buildup ? state.Shoot : state.Idle;
            stateTimer = shootTime;
        }
        var powered = stateCurrent != state.Idle;
        if (mainLight) mainLight.color = powered ? mainOnColor : Color.black;
        if (mainMesh && mainMesh.sharedMaterial) mainMesh.sharedMaterial.SetColor("_EmissionColor", powered ? mainOnColor : Color.black);
    }
}
