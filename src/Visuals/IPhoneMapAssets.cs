/*
 * Loads the map device's two meshes, plus a Standard-shader material with three textures, from the
 * mod's models folder, at most once until Dispose. A failure at any step releases whatever was
 * created and returns false. Later calls read no files and only report whether all three assets
 * exist. Dispose releases everything and clears the flag so the next Load tries again.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BribeZa.Visuals;

internal static class IPhoneMapAssets
{
    internal static Mesh Body;
    internal static Mesh Screen;
    internal static Material Finish;
    private static readonly Texture2D[] Textures = new Texture2D[3];
    private static bool attempted;

    internal static bool Load()
    {
        if (attempted)
            return Body && Screen && Finish;
        attempted = true;
        try
        {
            var root = System.IO.Path.Combine(Plugin.Instance.ModDirectory, "models", "iphone-map");
            Body = Vbr2Mesh.Read(System.IO.Path.Combine(root, "body.mesh"), "VBR iPhone body");
            Screen = Vbr2Mesh.Read(System.IO.Path.Combine(root, "screen.mesh"), "VBR iPhone screen");
            var standard = Shader.Find("Standard");
            if (!standard) throw new System.IO.InvalidDataException("Missing Standard shader.");
            Finish = new Material(standard) { name = "VBR Glacier Blue iPhone", color = Color.white };
            string[] names = { "base.png", "normal.png", "metallic-smoothness.png" };
            string[] slots = { "_MainTex", "_BumpMap", "_MetallicGlossMap" };
            for (var i = 0; i < names.Length; i++)
            {
                // Mipmaps are on. The normal and metallic-smoothness maps (indices 1 and 2) are
                // created linear, while the base color stays sRGB.
                var texture = Textures[i] = new Texture2D(2, 2, TextureFormat.RGBA32, true, i > 0) { name = "VBR iPhone " + names[i] };
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 4;
                // The true argument drops the CPU-side pixel copy after upload.
                if (!ImageConversion.LoadImage(texture, System.IO.File.ReadAllBytes(System.IO.Path.Combine(root, names[i])), true))
                    throw new System.IO.InvalidDataException("Invalid " + names[i]);
                Finish.SetTexture(slots[i], texture);
            }
            Finish.SetFloat("_GlossMapScale", 1f);
            // These keywords select the shader variants that sample the normal and metallic-gloss
            // maps.
            Finish.EnableKeyword("_NORMALMAP");
            Finish.EnableKeyword("_METALLICGLOSSMAP");
            return true;
        }
        catch (Exception ex)
        {
            Release();
            Plugin.Instance.Warn("iPhone map assets unavailable; keeping native device: " + ex.Message);
            return false;
        }
    }

    private static void Release()
    {
        if (Body) UnityEngine.Object.Destroy(Body);
        if (Screen) UnityEngine.Object.Destroy(Screen);
        if (Finish) UnityEngine.Object.Destroy(Finish);
        Body = null; Screen = null; Finish = null;
        foreach (var texture in Textures) if (texture) UnityEngine.Object.Destroy(texture);
        // Empties the slots so no destroyed texture lingers in the array.
        Array.Clear(Textures, 0, Textures.Length);
    }

    internal static void Dispose()
    {
        Release();
        attempted = false;
    }
}
