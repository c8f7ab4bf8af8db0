// Stand-in for the game's ExplosionPreset: the sounds an explosion plays.
using UnityEngine;

public partial class ExplosionPreset : ScriptableObject
{
    public Sound explosionSoundBig, explosionSoundBigGlobal;
}
