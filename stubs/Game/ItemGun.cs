// Stand-in for the game's ItemGun: a held gun whose Shoot runs a build-up, shooting and idle cycle.
using UnityEngine;

public partial class ItemGun : MonoBehaviour
{
    public enum State { Idle, Buildup, Shooting }
    private State stateCurrent;
    public float buildupTime = 1f, shootTime = 2f;
    private float stateTimer;

    public State StateCurrent => stateCurrent;

    public void Shoot()
    {
        if (stateCurrent != State.Idle) return;
        stateCurrent = State.Buildup;
        stateTimer = buildupTime;
    }

    private void Update()
    {
        if (stateCurrent == State.Idle || (stateTimer -= Time.deltaTime) > 0f) return;
        stateCurrent = stateCurrent == State.Buildup ? State.Shooting : State.Idle;
        stateTimer = shootTime;
    }
}
