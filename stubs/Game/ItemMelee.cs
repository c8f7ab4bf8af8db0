// Stand-in for the game's ItemMelee: a melee weapon item and its wear state.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemMelee : MonoBehaviour
{
    public enum State { Idle, Attacking, Used }
    public State currentState;
    public PhysGrabObject physGrabObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        physGrabObject = GetComponent<PhysGrabObject>();
        currentState = State.Idle;
    }
}
