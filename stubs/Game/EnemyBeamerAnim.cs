// Stand-in for the game's EnemyBeamerAnim: the Beamer visuals, whose Update fades the body's charge emission.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyBeamerAnim : MonoBehaviour
{
    public Enemy enemy;
    public EnemyBeamer controller;
    public MeshRenderer bodyRenderer;
    public bool noseEmission;
    public Color chargeColor = new Color(1f, 0.25f, 0.1f);
    private Color emissionColor = Color.black;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        emissionColor = Color.Lerp(emissionColor, noseEmission ? chargeColor : Color.black, Mathf.Clamp01(10f * Time.deltaTime));
        if (bodyRenderer && bodyRenderer.sharedMaterial) bodyRenderer.sharedMaterial.SetColor("_EmissionColor", emissionColor);
    }
}
