// Stand-in for the game's GameDirector: the game state, main camera and player list.
using System.Collections.Generic;
using UnityEngine;

public partial class GameDirector : MonoBehaviour
{
    public enum gameState { Load, Start, Main }
    public static GameDirector instance;
    public gameState currentState;
    public Camera MainCamera;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    private void Awake() => instance = this;
}
