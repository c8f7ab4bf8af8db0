// Stand-in for the game's EnemyValuableThrower: the Rugrat controller, its state, carry anchor and the acquire, carry and throw AI.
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

    private EnemyRigidbody body;
    private PhysGrabObject acquireTarget;

    private void Update()
    {
        if (!body) body = transform.parent.GetComponentInChildren<EnemyRigidbody>();
        stateTimer -= Time.deltaTime;
        if (currentState == State.Acquire)
        {
            if (!acquireTarget) acquireTarget = NearestValuable();
            if (!acquireTarget) { UpdateState(State.Idle); return; }
            Vector3 offset = acquireTarget.transform.position - body.transform.position;
            offset.y = 0f;
            if (offset.magnitude > 1f) body.transform.position += offset.normalized * Mathf.Min(offset.magnitude - 1f, 2f * Time.deltaTime);
            else { UpdateState(State.PickupStart); stateTimer = 3f; }
        }
        else if (currentState == State.PickupStart && stateTimer <= 0f)
        {
            valuableTarget = acquireTarget;
            acquireTarget = null;
            UpdateState(State.PickupIdle);
            stateTimer = 1.5f;
        }
        else if (currentState == State.PickupIdle && stateTimer <= 0f) { UpdateState(State.ThrownItemWait); stateTimer = 2f; }
        else if (currentState == State.ThrownItemWait && stateTimer <= 0f && !valuableTarget) UpdateState(State.Idle);
        if (valuableTarget && pickupTarget) valuableTarget.transform.position = pickupTarget.position;
    }

    PhysGrabObject NearestValuable()
    {
        PhysGrabObject best = null;
        foreach (ValuableObject valuable in FindObjectsOfType<ValuableObject>())
        {
            PhysGrabObject grab = valuable.GetComponent<PhysGrabObject>();
            float distance = Vector3.Distance(valuable.transform.position, body.transform.position);
            if (grab && !grab.dead && distance < 10f && (!best || distance < Vector3.Distance(best.transform.position, body.transform.position))) best = grab;
        }
        return best;
    }

    // Animation events of the "Pickup Intro" and "Pickup Outro" clips (EnemyValuableThrowerAnim).
    public void PickupEvent() => stateTimer = 0f;

    public void ThrowEvent()
    {
        if (!valuableTarget) return;
        Vector3 aim = playerTarget ? playerTarget.transform.position - valuableTarget.transform.position : transform.forward;
        valuableTarget.rb.linearVelocity = aim.normalized * 8f;
        valuableTarget = null;
    }
}
