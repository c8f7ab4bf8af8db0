// Stand-in for the game's ExtractionPoint: the haul goal screen and bar, and activation by its button.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public partial class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Active, Success }
    public State currentState;
    public bool inStartRoom = true;
    public TextMeshPro haulGoalScreen;
    public Transform haulBar;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        if (haulGoalScreen) haulGoalScreen.text = "$" + (RoundDirector.instance ? RoundDirector.instance.extractionHaulGoal : 0);
    }

    public void OnClick()
    {
        if (currentState == State.Idle) currentState = State.Active;
    }
}
