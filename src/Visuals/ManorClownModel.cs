/*
 * Swaps the Manor Clown valuable's head and arms meshes for meshes loaded from the mod folder,
 * gives both one shared textured material on the head's shader, and hides the body and nose
 * renderers. A postfix on ClownTrap.Start attaches a component only to instances with the expected
 * shape, and Apply switches between the replacement and the recorded originals according to the
 * ManorClownModel setting. The meshes, texture and material are static and are loaded on first
 * use. Refresh reapplies the setting to every instance, Dispose restores all instances and frees
 * the shared assets, and LateUpdate mirrors the nose material's emission keyword into the head's
 * emission colour.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(ClownTrap), "Start")]
sealed class ManorClownModel : MonoBehaviour
{
    const string PrefabName = "Valuable Manor Clown";
    /// <summary>
    /// Head emission colours used while the nose emission is off (idle) and on (warning).
    /// </summary>
    static readonly Color IdleEmission = new(0.13f, 0.13f, 0.13f);
    static readonly Color WarningEmission = new(0.7f, 0.14f, 0.06f);
    static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    static Mesh headMesh, collarMesh;
    static Material finish;
    static Texture2D atlas;
    /// <summary>
    /// Set before loading, so a failed load is not retried until Dispose resets it.
    /// </summary>
    static bool attempted;

    MeshFilter head, collar;
    MeshRenderer headRenderer, collarRenderer, body, nose;
    Mesh originalHead, originalArms;
    Material headMaterial, armsMaterial;
    /// <summary>
    /// The original block is kept for restoring, while the other block starts as a copy of it and
    /// receives the emission overrides.
    /// </summary>
    readonly MaterialPropertyBlock originalHeadProperties = new(), headProperties = new();
    bool applied, originalBodyHidden, originalNoseHidden, warning;

    static void Postfix(ClownTrap __instance)
    {
        string name = __instance.gameObject.name;
        // Matches only the prefab and its spawned clones.
        if (name != PrefabName && name != PrefabName + "(Clone)") return;
        // Every component, the expected mesh names and the Standard shader must be present;
        // otherwise nothing is attached and the clown stays unchanged.
        if (!__instance.Head.TryGetComponent(out MeshFilter head) ||
            !__instance.Arms.TryGetComponent(out MeshFilter collar) ||
            !__instance.Head.TryGetComponent(out MeshRenderer headRenderer) ||
            !__instance.Arms.TryGetComponent(out MeshRenderer collarRenderer) ||
            !__instance.Body.TryGetComponent(out MeshRenderer body) ||
            !__instance.Nose.TryGetComponent(out MeshRenderer nose) ||
            head.sharedMesh == null || head.sharedMesh.name != "Head" ||
            collar.sharedMesh == null || collar.sharedMesh.name != "Arms" ||
            headRenderer.sharedMaterial == null || headRenderer.sharedMaterial.shader.name != "Standard" ||
            collarRenderer.sharedMaterial == null) return;
        var view = __instance.gameObject.AddComponent<ManorClownModel>();
        view.head = head;
        view.collar = collar;
        view.headRenderer = headRenderer;
        view.collarRenderer = collarRenderer;
        view.body = body;
        view.nose = nose;
        view.Apply(Plugin.Instance.ManorClownModel.Value);
    }

    void Apply(bool enabled)
    {
        // Does nothing when called with the current state or after any tracked component is gone.
        if (applied == enabled || !head || !collar || !headRenderer || !collarRenderer || !body || !nose) return;
        if (enabled)
        {
            if (!attempted) Load(headRenderer.sharedMaterial.shader);
            // If loading failed, applied stays false, and later calls return here again without
            // reloading.
            if (!headMesh || !collarMesh || !finish) return;
            originalHead = head.sharedMesh;
            originalArms = collar.sharedMesh;
            headMaterial = headRenderer.sharedMaterial;
            armsMaterial = collarRenderer.sharedMaterial;
            originalBodyHidden = body.forceRenderingOff;
            originalNoseHidden = nose.forceRenderingOff;
            headRenderer.GetPropertyBlock(originalHeadProperties);
            // Starting from the current block keeps any existing overrides when the emission
            // colour is set on top.
            headRenderer.GetPropertyBlock(headProperties);
            head.sharedMesh = headMesh;
            collar.sharedMesh = collarMesh;
            headRenderer.sharedMaterial = finish;
            collarRenderer.sharedMaterial = finish;
            // forceRenderingOff only stops the body and nose from drawing; they stay active.
            body.forceRenderingOff = nose.forceRenderingOff = true;
            warning = false;
        }
        else
        {
            // Restores each original only while the replacement is still assigned, so changes made
            // elsewhere in the meantime are kept.
            if (head.sharedMesh == headMesh) head.sharedMesh = originalHead;
            if (collar.sharedMesh == collarMesh) collar.sharedMesh = originalArms;
            if (headRenderer.sharedMaterial == finish)
            {
                headRenderer.sharedMaterial = headMaterial;
                // An empty recorded block is restored as null, which clears any override.
                headRenderer.SetPropertyBlock(originalHeadProperties.isEmpty ? null : originalHeadProperties);
            }
            if (collarRenderer.sharedMaterial == finish) collarRenderer.sharedMaterial = armsMaterial;
            body.forceRenderingOff = originalBodyHidden;
            nose.forceRenderingOff = originalNoseHidden;
        }
        applied = enabled;
    }

    void LateUpdate()
    {
        // Skips while disabled, or after the head material has been changed away from the
        // replacement.
        if (!applied || !nose || !headRenderer || headRenderer.sharedMaterial != finish) return;
        var source = nose.sharedMaterial;
        bool active = source && source.IsKeywordEnabled("_EMISSION");
        // Writes a new property block only when the nose emission state changes.
        if (active == warning) return;
        warning = active;
        headProperties.SetColor(EmissionColor, warning ? WarningEmission : IdleEmission);
        headRenderer.SetPropertyBlock(headProperties);
    }

    /// <summary>
    /// Builds the shared assets from models/manor-clown in the mod directory, using the head's
    /// shader. Any exception releases whatever was already built and logs a warning.
    /// </summary>
    static void Load(Shader shader)
    {
        attempted = true;
        try
        {
            string directory = Path.Combine(Plugin.Instance.ModDirectory, "models", "manor-clown");
            headMesh = Vbr2Mesh.Read(Path.Combine(directory, "head.mesh"), "VBR Balatro Joker Head");
            collarMesh = Vbr2Mesh.Read(Path.Combine(directory, "collar.mesh"), "VBR Balatro Joker Collar");
            // Starts as a 2x2 texture that LoadImage resizes to the PNG; mipmaps are generated and
            // the texture is then marked non-readable.
            atlas = new(2, 2, TextureFormat.RGBA32, true) {name = "VBR Balatro Joker Atlas", filterMode = FilterMode.Trilinear, anisoLevel = 4};
            if (!ImageConversion.LoadImage(atlas, File.ReadAllBytes(Path.Combine(directory, "joker.png")), true))
                throw new InvalidDataException("Invalid Joker atlas.");
            finish = new(shader) {name = "VBR Balatro Joker", color = Color.white, mainTexture = atlas};
            finish.SetFloat("_Glossiness", .5f);
            finish.SetTexture("_EmissionMap", atlas);
            finish.SetColor(EmissionColor, IdleEmission);
            // The atlas also serves as the emission map, so IdleEmission or WarningEmission tints
            // it.
            finish.EnableKeyword("_EMISSION");
        }
        catch (Exception ex) { Release(); Plugin.Instance.Warn("Manor Clown replacement unavailable: " + ex.Message); }
    }

    internal static void Refresh()
    {
        foreach (var view in FindObjectsOfType<ManorClownModel>(true))
            view.Apply(Plugin.Instance.ManorClownModel.Value);
    }

    static void Release()
    {
        if (headMesh) Destroy(headMesh);
        if (collarMesh) Destroy(collarMesh);
        if (finish) Destroy(finish);
        if (atlas) Destroy(atlas);
        collarMesh = null;
        headMesh = null;
        finish = null;
        atlas = null;
    }

    internal static void Dispose()
    {
        // Reverts instances before the shared assets are destroyed, and resets attempted so that
        // the next enable loads again.
        foreach (var view in FindObjectsOfType<ManorClownModel>(true)) { view.Apply(false); Destroy(view); }
        Release();
        attempted = false;
    }
}
