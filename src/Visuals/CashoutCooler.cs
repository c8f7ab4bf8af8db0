/*
 * Replaces the look and impact sound of one specific cooler valuable with a custom terminal model
 * when a config option is on, and puts the stock mesh, material and audio back when it is off. A
 * Harmony postfix on ValuableObject.Awake attaches this component, plus a CashoutActivity, only to
 * coolers whose mesh and shader match what is expected. The replacement mesh, material, textures
 * and metal audio preset are static, loaded once on first use and shared by every cooler. Refresh
 * reapplies the current setting to all coolers, while Dispose reverts them, removes the added
 * components and frees the shared assets so a later load starts over.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BribeZa.Visuals;

[HarmonyPatch(typeof(ValuableObject), nameof(ValuableObject.Awake))]
internal sealed class CashoutCooler : MonoBehaviour
{
    /// <summary>
    /// Matched both bare and with the "(Clone)" suffix Unity appends to instantiated prefabs.
    /// </summary>
    private const string PrefabName = "Valuable Arctic Sample Cooler Wide";
    /// <summary>
    /// Slots 0 to 3 are filled by the SetTexture calls in Load and kept here so ReleaseAssets can
    /// destroy every texture created, including ones made before a load failed.
    /// </summary>
    private static readonly Texture2D[] Textures = new Texture2D[4];
    /// <summary>
    /// Reflection handle to the detector's private impactAudio field, which ApplyAudio keeps in
    /// step with audioPreset.
    /// </summary>
    private static readonly FieldInfo ImpactAudioField =
        AccessTools.Field(typeof(PhysGrabObjectImpactDetector), "impactAudio");
    private MeshFilter filter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// The stock mesh and material are kept so Apply can tell whether the renderer still shows them
    /// and can restore them.
    /// </summary>
    private Mesh originalMesh;
    private Material originalMaterial;
    private ValuableObject valuable;
    private PhysAudio originalAudio;
    private static Mesh terminal;
    private static Material finish;
    /// <summary>
    /// Each flag is set before its load runs, so a failed load is not retried on every Apply; only
    /// Dispose clears them.
    /// </summary>
    private static bool loadAttempted, audioLoadAttempted;
    private static PhysAudio metalAudio;
    private CashoutActivity activity;

    /// <summary>
    /// Returns early unless the object has an "Object/Mesh" child with both a MeshFilter and a
    /// MeshRenderer, the expected source mesh name and the Standard shader, so other valuables and
    /// already altered coolers are skipped.
    /// </summary>
    private static void Postfix(ValuableObject __instance)
    {
        var name = __instance.gameObject.name;
        if (name != PrefabName && name != PrefabName + "(Clone)")
        {
            return;
        }

        var mesh = __instance.transform.Find("Object/Mesh");
        if (!mesh || !mesh.TryGetComponent(out MeshFilter filter) ||
            !mesh.TryGetComponent(out MeshRenderer meshRenderer))
        {
            return;
        }

        var sourceMesh = filter.sharedMesh;
        var sourceMaterial = meshRenderer.sharedMaterial;
        if (!sourceMesh || sourceMesh.name != "Arctic Valuable Big Crate" ||
            !sourceMaterial || sourceMaterial.shader.name != "Standard")
        {
            return;
        }

        var cooler = __instance.gameObject.AddComponent<CashoutCooler>();
        cooler.filter = filter;
        cooler.meshRenderer = meshRenderer;
        cooler.originalMesh = sourceMesh;
        cooler.originalMaterial = sourceMaterial;
        cooler.valuable = __instance;
        cooler.originalAudio = __instance.audioPreset;
        // Apply runs before the activity is added, so on this first call activity is still null
        // and no Reset happens.
        cooler.Apply(Plugin.Instance.CashoutCoolerModel.Value);
        cooler.activity = __instance.gameObject.AddComponent<CashoutActivity>();
        cooler.activity.Initialize(__instance, filter, meshRenderer);
    }

    /// <summary>
    /// When enabled, the swap happens only while the renderer still holds the original mesh and
    /// material. When disabled, each part is restored only if it still holds this class's
    /// replacement, so changes made by anything else are left alone.
    /// </summary>
    private void Apply(bool enabled)
    {
        if (!enabled && activity)
        {
            activity.Reset();
        }

        // Metal audio needs both the model option and the Effects option to be on.
        ApplyAudio(enabled && Plugin.Instance.Effects.Value);

        if (!filter || !meshRenderer)
        {
            return;
        }

        if (enabled && filter.sharedMesh == originalMesh &&
            meshRenderer.sharedMaterial == originalMaterial)
        {
            if (!loadAttempted)
            {
                // The stock bounds are passed so the loaded mesh is scaled to fit the crate, and
                // the stock shader so the new material renders the same way.
                Load(originalMesh.bounds, originalMaterial.shader);
            }

            // After a failed load ReleaseAssets has left both null, so the cooler keeps its stock
            // look.
            if (terminal && finish)
            {
                filter.sharedMesh = terminal;
                meshRenderer.sharedMaterial = finish;
            }
        }
        else if (!enabled)
        {
            if (terminal && filter.sharedMesh == terminal)
            {
                filter.sharedMesh = originalMesh;
            }

            if (finish && meshRenderer.sharedMaterial == finish)
            {
                meshRenderer.sharedMaterial = originalMaterial;
            }
        }
    }

    private void ApplyAudio(bool enabled)
    {
        if (!valuable)
        {
            return;
        }

        if (enabled && !audioLoadAttempted)
        {
            audioLoadAttempted = true;
            // Takes level presets from Resources and from every RunManager level, flattens all
            // size lists, and picks the first valid snow bike entry to borrow its audio preset.
            var metalBigPrefab = Resources.LoadAll<LevelValuables>("ScriptableObjects")
                .Concat(RunManager.instance.levels.SelectMany(level => level.ValuablePresets))
                .SelectMany(preset => new[] { preset.tiny, preset.small, preset.medium,
                    preset.big, preset.wide, preset.tall, preset.veryTall })
                .Where(list => list != null)
                .SelectMany(list => list)
                .FirstOrDefault(item => item != null &&
                    item.PrefabName == "Valuable Arctic Snow Bike" && item.IsValid())?.Prefab;
            metalAudio = metalBigPrefab ? metalBigPrefab.GetComponent<ValuableObject>()?.audioPreset : null;
            // A preset with any other name is discarded, so only the expected hollow metal sound
            // is ever used.
            if (metalAudio && metalAudio.name != "PhysAudio - Metal Hollow Big")
            {
                metalAudio = null;
            }

            if (!metalAudio)
            {
                Plugin.Instance.Warn("Cashout Metal hollow Big audio preset was not found.");
            }
        }

        // If the metal preset was not found, the target falls back to the original even when
        // enabled.
        var target = enabled && metalAudio ? metalAudio : originalAudio;
        var current = valuable.audioPreset;
        // Leaves the audio alone when something else has already replaced it.
        if (current != originalAudio && current != metalAudio)
        {
            return;
        }

        valuable.audioPreset = target;
        var detector = valuable.GetComponent<PhysGrabObjectImpactDetector>();
        if (!detector)
        {
            return;
        }

        var impactAudio = (PhysAudio)ImpactAudioField.GetValue(detector);
        // The detector holds its own reference to the preset, so it is switched too, under the
        // same rule of touching only the two known presets.
        if (impactAudio == originalAudio || impactAudio == metalAudio)
        {
            ImpactAudioField.SetValue(detector, target);
        }
    }

    internal static void Refresh()
    {
        // The true argument makes the search include inactive objects.
        foreach (var cooler in FindObjectsOfType<CashoutCooler>(true))
        {
            cooler.Apply(Plugin.Instance.CashoutCoolerModel.Value);
        }
    }

    private static void Load(Bounds bounds, Shader shader)
    {
        // Set first so an exception still leaves the attempt recorded.
        loadAttempted = true;
        try
        {
            var directory = Path.Combine(Plugin.Instance.ModDirectory, "models", "cashout");
            terminal = ReadMesh(Path.Combine(directory, "terminal.mesh"), bounds);
            finish = new Material(shader) { name = "VBR Cashout Finish" };
            SetTexture(directory, 0, "base", "_MainTex", false);
            // Normal and metallic-smoothness maps are created linear because they hold data, while
            // base and emission hold colour.
            SetTexture(directory, 1, "normal", "_BumpMap", true);
            SetTexture(directory, 2, "metallic-smoothness", "_MetallicGlossMap", true);
            SetTexture(directory, 3, "emission", "_EmissionMap", false);
            finish.SetFloat("_GlossMapScale", 1f);
            // With a black emission colour the emission map adds no light as set up here.
            finish.SetColor("_EmissionColor", Color.black);
            finish.EnableKeyword("_NORMALMAP");
            finish.EnableKeyword("_METALLICGLOSSMAP");
            finish.EnableKeyword("_EMISSION");
        }
        catch (Exception ex)
        {
            ReleaseAssets();
            Plugin.Instance.Warn("Could not load the Cashout cooler model: " + ex.Message);
        }
    }

    private static void SetTexture(
        string directory, int index, string name, string property, bool linear)
    {
        // LoadImage resizes the texture to the PNG's size, and its true argument marks the texture
        // as no longer readable from script once uploaded.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true, linear)
        {
            name = "VBR Cashout " + name,
            filterMode = FilterMode.Trilinear,
            anisoLevel = 4
        };
        // Stored before the image is read so a texture whose load throws is still destroyed by
        // ReleaseAssets.
        Textures[index] = texture;
        if (!texture.LoadImage(File.ReadAllBytes(Path.Combine(directory, name + ".png")), true))
        {
            throw new InvalidDataException("Invalid Cashout texture " + name);
        }

        finish.SetTexture(property, texture);
    }

    /// <summary>
    /// Layout is a 12-byte header (magic, vertex count, index count), then 32 bytes per vertex
    /// (position, normal and UV floats), then 16-bit indices. For 100 vertices and 300 indices the
    /// file must be 12 + 3200 + 600 = 3812 bytes.
    /// </summary>
    private static Mesh ReadMesh(string path, Bounds target)
    {
        using var reader = new BinaryReader(File.OpenRead(path));
        if (reader.ReadUInt32() != 0x31524256)
        {
            throw new InvalidDataException("Invalid Cashout mesh header.");
        }

        var vertexCount = reader.ReadInt32();
        var indexCount = reader.ReadInt32();
        // The 65535 cap keeps every index within the 16-bit values the file stores.
        if (vertexCount is < 3 or > 65535 || indexCount < 3 || indexCount % 3 != 0 ||
            reader.BaseStream.Length != 12L + 32L * vertexCount + 2L * indexCount)
        {
            throw new InvalidDataException("Invalid Cashout mesh size.");
        }

        var vertices = new Vector3[vertexCount];
        var normals = new Vector3[vertexCount];
        var uvs = new Vector2[vertexCount];
        for (var i = 0; i < vertexCount; i++)
        {
            vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            uvs[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }

        var triangles = new int[indexCount];
        for (var i = 0; i < indexCount; i++)
        {
            triangles[i] = reader.ReadUInt16();
            if (triangles[i] >= vertexCount)
            {
                throw new InvalidDataException("Invalid Cashout triangle index.");
            }
        }

        // Starting at the first vertex with zero size stops the bounds from including the origin.
        var local = new Bounds(vertices[0], Vector3.zero);
        foreach (var vertex in vertices)
        {
            local.Encapsulate(vertex);
        }

        // The smallest axis ratio fits the model inside the target without distorting it. For a
        // target of 2 by 1 by 1 and a model of 1 by 1 by 1 the scale is 1.
        var scale = Mathf.Min(target.size.x / local.size.x, Mathf.Min(target.size.y / local.size.y,
            target.size.z / local.size.z));
        if (scale <= 0 || !float.IsFinite(scale))
        {
            throw new InvalidDataException("Invalid Cashout mesh bounds.");
        }

        for (var i = 0; i < vertexCount; i++)
        {
            // Each vertex is moved so the model's centre lands on the target's centre.
            vertices[i] = target.center + (vertices[i] - local.center) * scale;
        }

        var mesh = new Mesh
        {
            name = "VBR Cashout Terminal",
            vertices = vertices,
            normals = normals,
            uv = uvs,
            triangles = triangles
        };
        // Tangents are needed for the Standard shader's normal map.
        mesh.RecalculateTangents();
        return mesh;
    }

    private static void ReleaseAssets()
    {
        if (terminal)
        {
            Destroy(terminal);
        }

        if (finish)
        {
            Destroy(finish);
        }

        // Clearing the fields makes the checks in Apply treat the assets as absent.
        terminal = null;
        finish = null;
        foreach (var texture in Textures)
        {
            if (texture)
            {
                Destroy(texture);
            }
        }

        Array.Clear(Textures, 0, Textures.Length);
    }

    /// <summary>
    /// Every cooler is reverted before the shared assets are destroyed, since their renderers still
    /// reference them, and the flags are reset so the next Apply loads again.
    /// </summary>
    internal static void Dispose()
    {
        foreach (var cooler in FindObjectsOfType<CashoutCooler>(true))
        {
            cooler.Apply(false);
            if (cooler.activity)
            {
                Destroy(cooler.activity);
            }

            Destroy(cooler);
        }

        ReleaseAssets();
        loadAttempted = false;
        metalAudio = null;
        audioLoadAttempted = false;
    }
}
