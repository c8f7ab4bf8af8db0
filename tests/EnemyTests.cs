// Enderman Thin Man and Copper Golem Rugrat.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using BribeZa.Visuals;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BribeZa.Tests;

/// <summary>
/// Each test spawns an enemy through GameWorld, advances frames on a live Game, and checks what the
/// plug-in put on or around the native rig, including what it falls back to when resources in the
/// jar are damaged or missing.
/// </summary>
public class EnemyTests
{
    /// <summary>
    /// Prefix of every texture entry that Replace touches inside the jar; the names passed to
    /// Replace are relative to it.
    /// </summary>
    const string Textures = "assets/minecraft/textures/";
    /// <summary>
    /// A 90° turn about the vertical axis; FromRig conjugates bone rotations by it so rig rotations
    /// can be compared with the replacement model's joints.
    /// </summary>
    static readonly Quaternion RigToModel = Quaternion.Euler(0f, 90f, 0f);

    /// <summary>Starts the game with its own copy of the stand-in Minecraft install, edited first.</summary>
    static Game WithMinecraft(Action<string> edit) => new(plugin =>
    {
        // Every file under the repository's stubs/minecraft folder is copied, keeping its relative
        // path, into a fresh .minecraft folder before edit runs, so each test edits its own copy
        // and the repository files stay untouched.
        string stub = Path.Combine(GameHost.RepositoryRoot, "stubs", "minecraft");
        // Three levels above the folder the callback receives, then appdata/.minecraft; if that
        // folder is Root/BepInEx/plugins/BribeZa, three levels up is Root, giving
        // Root/appdata/.minecraft.
        string mc = Path.GetFullPath(Path.Combine(plugin, "..", "..", "..", "appdata", ".minecraft"));
        foreach (string file in Directory.GetFiles(stub, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(mc, Path.GetRelativePath(stub, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // File.Copy without overwrite throws if the target already exists, so this relies on
            // each Game having a new Root.
            File.Copy(file, target);
        }
        // edit runs only after the copy is complete, so it can change or delete any copied file,
        // including the jar itself.
        edit(mc);
    });

    /// <summary>
    /// Path of the client jar inside the copied install; Replace edits it and some cases delete it
    /// to test a missing client.
    /// </summary>
    static string Jar(string mc) => Path.Combine(mc, "versions", "1.21.11", "1.21.11.jar");

    /// <summary>Puts the bytes of jar entry <paramref name="from"/> under <paramref name="name"/>; null removes it.</summary>
    static void Replace(string mc, string name, string from)
    {
        // Update mode lets entries be read, deleted and created in one archive; disposing the
        // archive writes the changes back to the jar.
        using var jar = ZipFile.Open(Jar(mc), ZipArchiveMode.Update);
        var bytes = new MemoryStream();
        // The source bytes are buffered before the target is deleted, so from may even name the
        // same entry as name without losing its data.
        if (from != null) using (var source = jar.GetEntry(Textures + from).Open()) source.CopyTo(bytes);
        // The entry named by name must already exist in the jar.
        jar.GetEntry(Textures + name).Delete();
        // A new entry is created only when from is given, so a null from leaves name absent from
        // the jar, as the missing eyes-texture cases need.
        if (from != null) using (var target = jar.CreateEntry(Textures + name).Open()) target.Write(bytes.ToArray());
    }

    static (EnemyThinManAnim, EnemyHealth) ThinMan()
    {
        // The true argument searches inactive children too, so the animator is found even before
        // the spawned enemy is enabled; health is taken from the controller's object, not the
        // animator's.
        var anim = GameWorld.SpawnThinMan(Vector3.zero).GetComponentInChildren<EnemyThinManAnim>(true);
        return (anim, anim.controller.GetComponent<EnemyHealth>());
    }

    static (EnemyValuableThrowerAnim, EnemyHealth) Rugrat()
    {
        var anim = GameWorld.SpawnRugrat(Vector3.zero).GetComponentInChildren<EnemyValuableThrowerAnim>(true);
        return (anim, anim.controller.GetComponent<EnemyHealth>());
    }

    /// <summary>
    /// Returns null when no replacement model was attached, which the fallback cases assert on.
    /// </summary>
    static Transform Enderman(EnemyThinManAnim anim) => anim.mesh.transform.Find("Thin man body/VBR Enderman");

    /// <summary>
    /// Conjugation by RigToModel: a rotation about a rig axis becomes the same rotation about the
    /// model axis that the 90° yaw maps it to, so rig and model poses compare directly.
    /// </summary>
    static Quaternion FromRig(Quaternion bone) => RigToModel * bone * Quaternion.Inverse(RigToModel);

    /// <summary>
    /// Quaternion.Angle gives the angle between two orientations in degrees, so the default
    /// tolerance is a tenth of a degree, and q and -q count as equal.
    /// </summary>
    static bool Near(Quaternion a, Quaternion b, float degrees = 0.1f) => Quaternion.Angle(a, b) < degrees;

    static string[] Meshes(ParticleSystemRenderer renderer)
    {
        // GetMeshes fills an array sized to meshCount; returning names lets tests compare the
        // particle meshes by value.
        var meshes = new Mesh[renderer.meshCount];
        renderer.GetMeshes(meshes);
        return meshes.Select(mesh => mesh.name).ToArray();
    }

    /// <summary>The sources the game's Sound made while <paramref name="act"/> ran.</summary>
    static AudioSource[] Played(Action act)
    {
        // Snapshot of every AudioSource before act; a source counts as played only if it was
        // created during act, so a source that already existed and plays again is not reported.
        var before = Object.FindObjectsOfType<AudioSource>().ToHashSet();
        act();
        return Object.FindObjectsOfType<AudioSource>().Where(source => !before.Contains(source)).ToArray();
    }

    [Fact]
    public void ThinManShowsTheJarsEndermanOnItsRigWithHurtFlashAndPortalsAndOffRestores()
    {
        using var game = new Game();
        var (anim, health) = ThinMan();
        // Hides one native renderer before the model appears, so the later restore can be checked
        // to bring back this state rather than switching every renderer on.
        anim.renderers[1].forceRenderingOff = true;
        game.Frames(30);
        var model = Enderman(anim);
        Assert.True(model.gameObject.activeInHierarchy);
        Assert.All(anim.renderers, renderer => Assert.True(renderer.forceRenderingOff));
        Assert.False(anim.faceLight.enabled);
        var head = model.Find("head");
        var skin = head.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("VBR Enderman", skin.name);
        // A fixed texel of the skin is compared exactly, so any change to the texture's pixels on
        // load would fail this check.
        Assert.Equal(new Color(20 / 255f, 20 / 255f, 20 / 255f), ((Texture2D)skin.mainTexture).GetPixel(3, 3));
        Assert.NotNull(head.Find("hat"));

        var leg = anim.mesh.transform.Find("Thin man body/Thin man leg top (1)");
        // An arbitrary rig pose; after one frame the model's joints must follow it.
        leg.localRotation = Quaternion.Euler(30f, 10f, 5f);
        game.Frames(1);
        // The head is copied straight across: the rig head rotation carried into model axes must
        // equal the model head's local rotation.
        Assert.True(Near(FromRig(anim.head.localRotation), head.localRotation));
        // Negating x and y reflects the rotation through the local XY plane, so the expected left
        // leg pose is the rig leg mirrored and then carried into model axes.
        var mirrored = new Quaternion(-leg.localRotation.x, -leg.localRotation.y, leg.localRotation.z, leg.localRotation.w);
        Assert.True(Near(FromRig(mirrored), model.Find("left_leg").localRotation));

        // Overlays are found by name including disabled ones, because they stay disabled until the
        // enemy is hurt; this model carries seven.
        var overlays = model.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => renderer.name == "Hurt Overlay").ToArray();
        Assert.Equal(7, overlays.Length);
        health.Hurt(10, Vector3.zero);
        Assert.All(overlays, overlay => Assert.True(overlay.enabled));
        // One texel of the first overlay's texture must be strongly red with almost no green.
        var red = ((Texture2D)overlays[0].sharedMaterial.mainTexture).GetPixel(3, 3);
        Assert.True(red.r > 0.3f && red.g < 0.07f);
        // The flash is still on 25 frames after the hit and off by 35, which bounds its length
        // between those frame counts.
        game.Frames(25);
        Assert.All(overlays, overlay => Assert.True(overlay.enabled));
        game.Frames(10);
        Assert.All(overlays, overlay => Assert.False(overlay.enabled));

        var portals = model.Find("VBR Portal Particles").GetComponent<ParticleSystem>();
        // The 200-slot buffer is larger than the allowed maximum of 100, so GetParticles returns
        // the live count rather than being capped by the buffer.
        var particles = new ParticleSystem.Particle[200];
        int count = portals.GetParticles(particles);
        Assert.InRange(count, 20, 100);
        Assert.All(particles.Take(count), particle =>
        {
            Color color = particle.startColor;
            // Channels are checked as ratios to blue rather than raw values, so particles of any
            // brightness pass as long as their channel proportions match.
            Assert.InRange(color.r / color.b, 0.88f, 0.92f);
            Assert.InRange(color.g / color.b, 0.28f, 0.32f);
        });

        // Turning the setting off at runtime must remove the model without respawning the enemy;
        // one frame is enough for the change to apply.
        Plugin.Instance.EndermanAppearance.Value = false;
        game.Frames(1);
        Assert.False(model.gameObject.activeInHierarchy);
        // Only renderer 1, which the test hid before the model appeared, stays hidden, so each
        // renderer gets back its earlier flag instead of all being cleared.
        Assert.Equal(new[] { false, true, false, false, false, false }, anim.renderers.Select(renderer => renderer.forceRenderingOff));
        Assert.True(anim.faceLight.enabled);
        // Portal particles are cleared, not just hidden, when the appearance is turned off.
        Assert.Equal(0, portals.particleCount);
        // Turning the setting back on reactivates the same model object held in model.
        Plugin.Instance.EndermanAppearance.Value = true;
        game.Frames(1);
        Assert.True(model.gameObject.activeInHierarchy);
    }

    [Fact]
    public void EndermanTextureOfWrongSizeMissingOrNoJarKeepsTheThinManAndABadPortalSpriteOnlyDropsPortals()
    {
        // Each case damages one resource in a private copy of the install and names the warning
        // that must be logged; in every case the native Thin Man stays fully visible with its face
        // light on.
        foreach (var (edit, warning) in new (Action<string>, string)[]
        {
            (mc => Replace(mc, "entity/enderman/enderman.png", "entity/copper_golem/copper_golem.png"), "Invalid enderman texture dimensions."),
            (mc => Replace(mc, "entity/enderman/enderman_eyes.png", null), "Invalid enderman_eyes texture in the Minecraft client."),
            (mc => File.Delete(Jar(mc)), "Enderman appearance unavailable. Using the native Thin Man.")
        })
        {
            using var game = WithMinecraft(edit);
            var (anim, _) = ThinMan();
            // Three frames are enough for the load to fail and the warning to be written.
            game.Frames(3);
            // The warning text doubles as the assertion message, so a failing case identifies
            // itself.
            Assert.True(game.Logged(warning), warning);
            Assert.Null(Enderman(anim));
            Assert.All(anim.renderers, renderer => Assert.False(renderer.forceRenderingOff));
            Assert.True(anim.faceLight.enabled);
        }
        // The portal sprite generic_3 is overwritten with the eyes texture, giving it the wrong
        // size while every enderman texture stays valid.
        using (var game = WithMinecraft(mc => Replace(mc, "particle/generic_3.png", "entity/enderman/enderman_eyes.png")))
        {
            var (anim, _) = ThinMan();
            game.Frames(3);
            Assert.True(game.Logged("Enderman portal particles unavailable. Invalid portal sprite dimensions at index 3."));
            Assert.True(Enderman(anim).gameObject.activeInHierarchy);
            // A bad sprite drops only the particle system; the model itself is still built and
            // shown.
            Assert.Null(Enderman(anim).Find("VBR Portal Particles"));
        }
    }

    [Fact]
    public void RugratShowsTheCopperGolemWithStageHurtFlashDebrisAndMinecraftSoundsAndOffRestores()
    {
        using var game = new Game();
        var (anim, health) = Rugrat();
        // Setting the native sounds to 0.2 lets later checks tell the native hurt sound apart from
        // the replacement clips, which play at other volumes.
        anim.hurtSound.Volume = anim.deathSound.Volume = 0.2f;
        // The material is kept so the restore can be checked to put back this exact instance.
        var bits = anim.particleBits.GetComponent<ParticleSystemRenderer>();
        var bitsMaterial = bits.sharedMaterial;
        game.Frames(2);
        var golem = anim.GetComponent<RugratAppearance>();
        Assert.True(golem.Replacement.activeInHierarchy);
        Assert.All(anim.renderers, renderer => Assert.True(renderer.forceRenderingOff));
        var body = golem.Rig.Body.GetComponent<MeshRenderer>();
        Assert.Equal("VBR copper_golem", body.sharedMaterial.name);
        Assert.Equal(new Color(180 / 255f, 110 / 255f, 70 / 255f), ((Texture2D)body.sharedMaterial.mainTexture).GetPixel(5, 5));
        Assert.Equal("VBR copper_golem Eyes", golem.Rig.Head.Find("Minecraft eyes").GetComponent<MeshRenderer>().sharedMaterial.name);

        var overlays = golem.Replacement.GetComponentsInChildren<MeshRenderer>(true).Where(renderer => renderer.name == "Hurt overlay").ToArray();
        Assert.Equal(6, overlays.Length);
        // Single asserts that the hurt creates exactly one new AudioSource, so the native hurt
        // sound must not play alongside the replacement clip.
        var hurt = Played(() => health.Hurt(30, Vector3.zero)).Single();
        Assert.StartsWith("VBR/Minecraft/mob/coppergolem/regular/hurt", hurt.clip.name);
        Assert.Equal(0.5f, hurt.volume, 4);
        Assert.Equal(1f, hurt.pitch);
        // Thirty damage switches the body to the exposed skin at once, and the hurt overlays use
        // that new stage's material.
        Assert.Equal("VBR exposed_copper_golem", body.sharedMaterial.name);
        Assert.All(overlays, overlay => Assert.True(overlay.enabled));
        Assert.Equal("VBR exposed_copper_golem Hurt", overlays[0].sharedMaterial.name);
        game.Frames(35);
        Assert.All(overlays, overlay => Assert.False(overlay.enabled));
        // Healing the same amount brings back the copper skin, so the stage follows current health
        // rather than only rising.
        health.Heal(30);
        game.Frames(1);
        Assert.Equal("VBR copper_golem", body.sharedMaterial.name);

        // With effects on, a stun must not start the native stun sound; once Effects is off, the
        // native stun sound plays and hurt uses the native clip at the volume set above.
        anim.enemy.StunSet(1f);
        game.Frames(2);
        Assert.False(anim.stunSound.Source.isPlaying);
        Plugin.Instance.Effects.Value = false;
        game.Frames(2);
        Assert.True(anim.stunSound.Source.isPlaying);
        hurt = Played(() => health.Hurt(1, Vector3.zero)).Single();
        Assert.Equal(("enemy valuable thrower hurt", 0.2f), (hurt.clip.name, hurt.volume));
        Plugin.Instance.Effects.Value = true;

        // While the golem shows, the debris emits one chip mesh instead of the four native bits.
        Assert.Equal(new[] { "VBR Copper Golem chip" }, Meshes(bits));
        // Disabling the golem brings back the native renderers, the four bit meshes, the same
        // material instance and the native hurt sound.
        Plugin.Instance.CopperGolemRugrat.Value = false;
        game.Frames(1);
        Assert.False(golem.Replacement.activeInHierarchy);
        Assert.All(anim.renderers, renderer => Assert.False(renderer.forceRenderingOff));
        Assert.Equal(new[] { "Bit 1", "Bit 2", "Bit 3", "Bit 4" }, Meshes(bits));
        Assert.Same(bitsMaterial, bits.sharedMaterial);
        Assert.Equal("enemy valuable thrower hurt", Played(() => health.Hurt(1, Vector3.zero)).Single().clip.name);
        Plugin.Instance.CopperGolemRugrat.Value = true;
        game.Frames(1);
        Assert.True(golem.Replacement.activeInHierarchy);

        // A lethal hit may create several sources, so only the one whose clip is a death clip is
        // picked out; at death the debris material switches to the oxidized skin.
        var death = Played(() => health.Hurt(500, Vector3.zero)).Single(source => source.clip.name.Contains("death"));
        Assert.StartsWith("VBR/Minecraft/mob/coppergolem/regular/death", death.clip.name);
        Assert.Equal(0.6f, death.volume, 4);
        Assert.Equal(new[] { "VBR Copper Golem chip" }, Meshes(bits));
        Assert.Equal("VBR oxidized_copper_golem", bits.sharedMaterial.name);
    }

    [Fact]
    public void OxidationStageChangesJustPastEachHealthQuarterAndARespawnBringsCopperBack()
    {
        using var game = new Game();
        var (anim, health) = Rugrat();
        game.Frames(2);
        var rig = anim.GetComponent<RugratAppearance>().Rig;
        var body = rig.Body.GetComponent<MeshRenderer>();
        // Damage is cumulative: totals 24, 25, 49, 50, 74, 75 and 99 give stages 0, 1, 1, 2, 2, 3
        // and 3, so new stages begin at totals 25, 50 and 75.
        foreach (var (damage, stage) in new[] { (24, 0), (1, 1), (24, 1), (1, 2), (24, 2), (1, 3), (24, 3) })
        {
            health.Hurt(damage, Vector3.zero);
            game.Frames(1);
            Assert.Equal(stage, rig.Stage);
            // The expected material name comes from the CopperGolemModel.Skins entry for the
            // stage, which ties stage numbers to the order of that array.
            Assert.Equal("VBR " + CopperGolemModel.Skins[stage], body.sharedMaterial.name);
        }
        // A total of 100 still gives stage 3, so the stage stops at the last skin.
        health.Hurt(1, Vector3.zero);
        game.Frames(1);
        Assert.Equal(3, rig.Stage);
        // EnemyParent's Spawn is looked up by name through Harmony's AccessTools and invoked
        // directly; a respawn must reset the stage to 0.
        AccessTools.Method(typeof(EnemyParent), "Spawn").Invoke(anim.GetComponentInParent<EnemyParent>(true), null);
        game.Frames(1);
        Assert.Equal(0, rig.Stage);
    }

    [Fact]
    public void GolemSamplesWalkCurvesAndCarryOffsetsAndItsIdleSpinPlaysTheSpinCue()
    {
        using var game = new Game();
        var (anim, _) = Rugrat();
        game.Frames(2);
        var rig = anim.GetComponent<RugratAppearance>().Rig;
        // Forces the Move state at a quarter of its normalized time, so the golem's sampled walk
        // pose can be compared with a fixed arm angle within 0.2 degrees.
        anim.animator.SetCurrentState("Move", 0.25f);
        game.Frames(1);
        Assert.True(Near(Quaternion.AngleAxis(-14.375f, Vector3.right), rig.RightArm.localRotation, 0.2f));

        // In the carry state the follow target moves 0.05 forward on each of five frames, 0.25 in
        // all, and the left arm's offset must then match the expected values to three decimals.
        anim.controller.currentState = EnemyValuableThrower.State.ItemPointMove;
        for (int i = 0; i < 5; i++) { anim.followTarget.position += Vector3.forward * 0.05f; game.Frames(1); }
        Assert.Equal(5.9788f, rig.LeftArm.localPosition.y, 3);
        Assert.Equal(0.07004f, rig.LeftArm.localPosition.z, 3);

        // The idle spin does not start on a set frame, so up to 800 frames run one at a time, each
        // wrapped in Played, until a spin clip appears.
        anim.controller.currentState = EnemyValuableThrower.State.Idle;
        AudioSource spin = null;
        for (int frame = 0; frame < 800 && spin == null; frame++)
            spin = Played(() => game.Frames(1)).FirstOrDefault(source => source.clip.name.StartsWith("VBR/Minecraft/mob/coppergolem/spin"));
        Assert.NotNull(spin);
        Assert.Equal(1f, spin.pitch);
        // While the spin sound starts the body is turned more than 5 degrees from rest, and within
        // 200 more frames it settles back to within 0.1 degrees.
        Assert.False(Near(Quaternion.identity, rig.Body.localRotation, 5f));
        game.Frames(200);
        Assert.True(Near(Quaternion.identity, rig.Body.localRotation));
    }

    [Fact]
    public void GolemKeepsTheNativeRugratOnBadTexturesOrNoJarAndNativeSoundsOnAnUndecodableClip()
    {
        // Each case breaks one resource: a texture of the wrong size, a missing eyes texture or no
        // jar at all; the golem is not built, native renderers stay on and the native hurt sound
        // plays.
        foreach (var (edit, warning) in new (Action<string>, string)[]
        {
            (mc => Replace(mc, "entity/copper_golem/weathered_copper_golem.png", "entity/enderman/enderman.png"), "Invalid Copper Golem texture dimensions."),
            (mc => Replace(mc, "entity/copper_golem/exposed_copper_golem_eyes.png", null), "Invalid Copper Golem texture exposed_copper_golem_eyes"),
            (mc => File.Delete(Jar(mc)), "Copper Golem resources unavailable; keeping native Rugrat.")
        })
        {
            using var game = WithMinecraft(edit);
            var (anim, health) = Rugrat();
            game.Frames(3);
            Assert.True(game.Logged(warning), warning);
            Assert.Null(anim.GetComponent<RugratAppearance>().Replacement);
            Assert.All(anim.renderers, renderer => Assert.False(renderer.forceRenderingOff));
            Assert.Equal("enemy valuable thrower hurt", Played(() => health.Hurt(10, Vector3.zero)).Single().clip.name);
        }
        using (var game = WithMinecraft(mc =>
        {
            // A payload that is not audio is stored as a loose asset object: its folder is the
            // first two hex characters of its lowercase SHA-1 and its file name is the whole hash.
            byte[] junk = "not a vorbis stream"u8.ToArray();
            string hash = Convert.ToHexString(SHA1.HashData(junk)).ToLowerInvariant();
            Directory.CreateDirectory(Path.Combine(mc, "assets", "objects", hash[..2]));
            File.WriteAllBytes(Path.Combine(mc, "assets", "objects", hash[..2], hash), junk);
            string index = Path.Combine(mc, "assets", "indexes", "1.21.json");
            var json = JObject.Parse(File.ReadAllText(index));
            // Only the spin2 index entry is pointed at the payload, so just that clip fails to
            // decode; the golem still shows, but the native audio is kept for everything because
            // the clip set is incomplete.
            json["objects"]["minecraft/sounds/mob/coppergolem/spin2.ogg"]["hash"] = hash;
            File.WriteAllText(index, json.ToString());
        }))
        {
            var (anim, health) = Rugrat();
            game.Frames(3);
            Assert.True(game.Logged("Copper Golem clip failed to decode: mob/coppergolem/spin2"));
            Assert.True(game.Logged("Copper Golem audio was incomplete; retaining native Rugrat audio."));
            Assert.True(anim.GetComponent<RugratAppearance>().Showing);
            Assert.Equal("enemy valuable thrower hurt", Played(() => health.Hurt(10, Vector3.zero)).Single().clip.name);
        }
    }
}
