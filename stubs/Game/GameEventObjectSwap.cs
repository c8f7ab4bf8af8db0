// Stand-in for the game's GameEventObjectSwap: shows an object's seasonal-event version instead of its regular one.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GameEventObjectSwap : MonoBehaviour
{
    public GameObject regularObject, eventObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        bool halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween;
        if (regularObject) regularObject.SetActive(!halloween);
        if (eventObject) eventObject.SetActive(halloween);
    }
}
