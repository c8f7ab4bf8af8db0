// Stand-in for the game's ClownTrap: the Manor Clown valuable whose nose lights up while the trap runs.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ClownTrap : MonoBehaviour
{
    public GameObject Head;
    public GameObject Arms;
    public GameObject Body;
    public GameObject Nose;
    public bool trapActive;
    public float trapTimer;
    private Material noseMaterial;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (Nose && Nose.TryGetComponent(out MeshRenderer nose)) noseMaterial = nose.material;
        SetEmission(false);
    }

    public void TrapStart(float time = 3f)
    {
        trapActive = true;
        trapTimer = time;
        SetEmission(true);
    }

    public void TrapStop()
    {
        trapActive = false;
        SetEmission(false);
    }

    private void Update()
    {
        if (!trapActive) return;
        trapTimer -= Time.deltaTime;
        if (trapTimer <= 0f) TrapStop();
    }

    private void SetEmission(bool on)
    {
        if (!noseMaterial) return;
        if (on) noseMaterial.EnableKeyword("_EMISSION");
        else noseMaterial.DisableKeyword("_EMISSION");
        noseMaterial.SetColor("_EmissionColor", on ? Color.red : Color.black);
    }
}
