// Stand-in for the game's EnemyGnome: the gnome enemy, owning its voice.
using UnityEngine;

public partial class EnemyGnome : MonoBehaviour
{
    public EnemyGnomeVoice voice;

    void Awake() { voice = new EnemyGnomeVoice(); }
    void Start() { voice.LoopSetup(); voice.Play(); }
}
