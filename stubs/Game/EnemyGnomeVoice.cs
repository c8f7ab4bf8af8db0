// Stand-in for the game's EnemyGnomeVoice: a gnome's voice (a plain object held by the gnome), picking its Halloween or regular lines.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyGnomeVoice
{
    public bool halloween;
    public int plays;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoopSetup() { halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play() { halloween = GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween; plays++; }
}
