// Stand-in for the game's ParticleScriptExplosion: an explosion and its local and global blast sounds.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ParticleScriptExplosion : MonoBehaviour
{
    public ExplosionPreset explosionPreset;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn(Vector3 position, float size, bool disableSound = false)
    {
        if (disableSound || !explosionPreset) return;
        explosionPreset.explosionSoundBig.Play(position);
        explosionPreset.explosionSoundBigGlobal.Play(position);
    }
}
