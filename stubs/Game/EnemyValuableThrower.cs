// Stand-in for the game's EnemyValuableThrower: the Rugrat controller, its state and carry anchor.
using UnityEngine;

public partial class EnemyValuableThrower : MonoBehaviour
{
    public enum State { Disabled, Idle, Acquire, PickupStart, PickupIdle, ItemPointMove, ThrownItemWait }
    public State currentState = State.Idle;
    public Transform pickupTarget;
    private float stateTimer;
    private PhysGrabObject valuableTarget;
    private PlayerAvatar playerTarget;

    private void UpdateState(State _state)
    {
        if (currentState == _state) return;
        currentState = _state;
        stateTimer = 0f;
    }
}
