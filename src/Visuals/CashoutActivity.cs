using UnityEngine;

namespace BribeZa.Visuals;

/// <summary>
/// The Cashout terminal's held glow sequence. While the local player holds the crate, the emission
/// fades up over half a second and then pulses once a second; a release fades it out. A value loss
/// flashes red. Everything is written through the crate's own property block, because the finish
/// material is shared by every crate.
/// </summary>
internal sealed class CashoutActivity : MonoBehaviour
{
    private const float FadeIn = .5f, FadeOut = .3f, FlashTime = .35f;
    private static readonly Color Glow = new(1.6f, 1.6f, 1.6f, 1f), Flash = new(3f, .15f, .1f, 1f);
    private readonly MaterialPropertyBlock block = new();
    private MeshRenderer meshRenderer;
    private PhysGrabObject grab;
    private float level, heldTime, flashEnd;
    private bool written;

    internal bool IsHeld => grab && grab.grabbedLocal;

    internal void Initialize(ValuableObject valuable, MeshFilter filter, MeshRenderer renderer)
    {
        meshRenderer = renderer;
        grab = valuable.GetComponent<PhysGrabObject>();
        Reset();
    }

    internal void Damage()
    {
        if (Shown) flashEnd = Time.time + FlashTime;
    }

    /// <summary>Stops the sequence and removes the emission override.</summary>
    internal void Reset()
    {
        level = 0f; heldTime = 0f; flashEnd = 0f;
        if (written && meshRenderer) meshRenderer.SetPropertyBlock(null);
        written = false;
    }

    private bool Shown => meshRenderer && Plugin.Instance.CashoutCoolerModel.Value &&
        meshRenderer.sharedMaterial && meshRenderer.sharedMaterial.name == "VBR Cashout Finish";

    private void LateUpdate()
    {
        if (!Shown) { if (written) Reset(); return; }
        bool held = IsHeld;
        heldTime = held ? heldTime + Time.deltaTime : 0f;
        level = Mathf.MoveTowards(level, held ? 1f : 0f, Time.deltaTime / (held ? FadeIn : FadeOut));
        // After the fade-in the glow breathes between 75% and 125% once a second.
        float pulse = heldTime > FadeIn ? 1f + .25f * Mathf.Sin((heldTime - FadeIn) * 2f * Mathf.PI) : 1f;
        Color emission = Glow * (level * pulse);
        if (Time.time < flashEnd) emission = Color.Lerp(emission, Flash, (flashEnd - Time.time) / FlashTime);
        emission.a = 1f;
        if (level <= 0f && Time.time >= flashEnd) { if (written) Reset(); return; }
        meshRenderer.GetPropertyBlock(block);
        block.SetColor("_EmissionColor", emission);
        meshRenderer.SetPropertyBlock(block);
        written = true;
    }

    private void OnDestroy() => Reset();
}
