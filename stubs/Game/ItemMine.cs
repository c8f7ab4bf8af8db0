// Stand-in for the game's ItemMine: armed → triggering (beeping) → triggered.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemMine : MonoBehaviour
{
    public enum States { Disarmed, Armed, Triggering, Triggered }
    public States state = States.Armed;
    public Sound soundTriggereringBeep;
    public float triggerDelay = 1f;
    float stateTimer, beepTimer;

    void Update() { if (state == States.Triggering) StateTriggering(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateSetRPC(States _state)
    {
        state = _state;
        stateTimer = 0f;
        beepTimer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void StateTriggering()
    {
        stateTimer += Time.deltaTime;
        beepTimer -= Time.deltaTime;
        if (beepTimer <= 0f)
        {
            soundTriggereringBeep.Play(transform.position);
            beepTimer = 0.25f;
        }
        if (stateTimer < triggerDelay) return;
        ItemMineExplosive explosive = GetComponent<ItemMineExplosive>();
        if (explosive) explosive.OnTriggered();
        StateSetRPC(States.Triggered);
    }
}
