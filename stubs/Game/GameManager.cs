// Stand-in for the game's GameManager: single-player game session; the command line's --halloween starts the Halloween event.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public int gameMode;
    public enum GameEvents { None, Halloween }
    public GameEvents gameEvent;
    public GameEvents currentGameEvent { [MethodImpl(MethodImplOptions.NoInlining)] get { return gameEvent; } }

    private void Awake()
    {
        instance = this;
        if (Environment.GetCommandLineArgs().Contains("--halloween")) gameEvent = GameEvents.Halloween;
    }

    public static bool Multiplayer() => instance && instance.gameMode == 1;
}
