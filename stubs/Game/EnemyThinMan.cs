// Stand-in for the game's EnemyThinMan: a Thin Man controller cycling its states and tentacle opening.
using UnityEngine;

public partial class EnemyThinMan : MonoBehaviour
{
    public enum State { Idle, Wander, Attack, ChargePlus, ReturnFromExert }
    public State currentState;
    public float tentacleLerp;
    public float stateTimer = 3f;

    private void Update()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            currentState = currentState == State.ReturnFromExert ? State.Idle : currentState + 1;
            stateTimer = currentState switch { State.Idle => 3f, State.Wander => 4f, _ => 1f };
        }
        var open = currentState is State.Attack or State.ChargePlus;
        tentacleLerp = Mathf.MoveTowards(tentacleLerp, open ? 1f : 0f, 2f * Time.deltaTime);
    }
}
