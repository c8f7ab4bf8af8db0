// Stand-in for the game's RoundDirector: the level's haul goal, current haul and extraction points.
using System.Collections.Generic;
using UnityEngine;

public partial class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public int extractionHaulGoal;
    public int currentHaul;
    public bool allExtractionPointsCompleted;
    public int extractionPoints;
    public List<GameObject> extractionPointList = new List<GameObject>();

    private void Awake() => instance = this;
}
