// Stand-in for the game's ItemMineExplosive: a triggered mine spawns its explosion.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ItemMineExplosive : MonoBehaviour
{
    public ParticleScriptExplosion particleScriptExplosion;
    public float explosionSize = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTriggered()
    {
        if (particleScriptExplosion) particleScriptExplosion.Spawn(transform.position, explosionSize);
    }
}
