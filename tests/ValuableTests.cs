// J13–J21 valuable and item models; the rules they rest on: model file checks, fitting to bounds, restore on off.
using System;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace BribeZa.Tests;

public class ValuableTests
{
    const string Wide = "Valuable Arctic Sample Cooler Wide", Chest = "Valuable Arctic Sample Cooler", Laptop = "Valuable Arctic Laptop",
        Computer = "Valuable Arctic Computer", Phone = "Valuable Arctic Phone", Hammer = "Item Melee Sledge Hammer",
        Box = "Valuable Wizard Cauldron Box", Clown = "Valuable Manor Clown", Painting = "Valuable Manor Painting";

    // Each model's swapped part (the clown's head stands for its parts).
    static readonly (string Prefab, string Part)[] Models =
    {
        (Wide, "Object/Mesh"), (Chest, "Object/Mesh"), (Laptop, "Object/Mesh"), (Computer, "Object/Mesh"), (Phone, "Object/Mesh"),
        (Hammer, "Mesh Healthy"), (Box, "Object/Mesh (Box)"), (Clown, "Object/Mesh/Head"), (Painting, "Object/Mesh/painting"),
    };

    static ConfigEntry<bool>[] Switches => new[]
    {
        Plugin.Instance.CashoutCoolerModel, Plugin.Instance.FortniteChestModel, Plugin.Instance.ArcticLaptopModel,
        Plugin.Instance.ArcticComputerModel, Plugin.Instance.ArcticPhoneModel, Plugin.Instance.SledgeHammerModel,
        Plugin.Instance.WizardCauldronBoxModel, Plugin.Instance.ManorClownModel, Plugin.Instance.ManorPaintingArt,
    };

    static GameObject Spawn(Game game, string prefab)
    {
        var spawned = prefab == Hammer ? GameWorld.SpawnSledgeHammer(Vector3.one) : GameWorld.SpawnValuable(prefab, Vector3.one);
        game.Frames(2);
        return spawned;
    }

    static T Part<T>(GameObject go, string path = "Object/Mesh") where T : Component => go.transform.Find(path).GetComponent<T>();
    static string MeshName(GameObject go, string path = "Object/Mesh") => Part<MeshFilter>(go, path).sharedMesh.name;
    static Material Finish(GameObject go, string path = "Object/Mesh") => Part<MeshRenderer>(go, path).sharedMaterial;

    static MaterialPropertyBlock Block(Renderer renderer)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block;
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"{expected} != {actual}");

    static void Set(Game game, bool value, params ConfigEntry<bool>[] entries)
    {
        foreach (var entry in entries) entry.Value = value;
        game.Frames(2);
    }

    // A box mesh of 8 vertices (unit normals, indices 0..7) in the VBR1 (16-bit indices) or VBR2/chest layout.
    static byte[] ModelFile(Vector3 size, Vector3 centre, bool vbr1 = false)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(Encoding.ASCII.GetBytes(vbr1 ? "VBR1" : "VBR2"));
        writer.Write(8); writer.Write(36);
        for (int i = 0; i < 8; i++)
            foreach (float f in new[] { centre.x + ((i & 1) - .5f) * size.x, centre.y + ((i >> 1 & 1) - .5f) * size.y, centre.z + ((i >> 2 & 1) - .5f) * size.z, 0, 1, 0, 0, 0 })
                writer.Write(f);
        for (int i = 0; i < 36; i++) { if (vbr1) writer.Write((ushort)(i % 8)); else writer.Write(i % 8); }
        return stream.ToArray();
    }

    static byte[] Patch(byte[] bytes, int at, byte[] value) { value.CopyTo(bytes, at < 0 ? bytes.Length + at : at); return bytes; }
    static byte[] Good(bool vbr1 = false) => ModelFile(Vector3.one, Vector3.zero, vbr1);

    [Fact]
    public void CashoutCoolerGlowsWhileHeldFlashesOnValueLossAndTakesTheSnowBikeMetalAudio()
    {
        using var game = new Game();
        var crate = Spawn(game, Wide);
        var renderer = Part<MeshRenderer>(crate);
        var valuable = crate.GetComponent<ValuableObject>();
        var detector = crate.GetComponent<PhysGrabObjectImpactDetector>();
        Assert.Equal("VBR Cashout Terminal", MeshName(crate));
        Assert.Equal("VBR Cashout Finish", renderer.sharedMaterial.name);
        Assert.Equal("VBR Cashout emission", renderer.sharedMaterial.GetTexture("_EmissionMap").name);
        Assert.Equal("PhysAudio - Metal Hollow Big", valuable.audioPreset.name);
        Assert.Same(valuable.audioPreset, detector.impactAudio);

        detector.Break(50f);
        game.Frames(1);
        Assert.False(renderer.HasPropertyBlock()); // dark while nobody holds it, a loss then does not flash

        var grabber = GameWorld.SpawnLocalPlayer(Vector3.zero).physGrabber;
        grabber.Grab(crate.GetComponent<PhysGrabObject>());
        game.Frames(60);
        Color held = Block(renderer).GetColor("_EmissionColor");
        Assert.InRange(held.r, 1.2f, 2f);
        Assert.Equal(held.r, held.b, 3);
        float value = valuable.dollarValueCurrent;
        detector.Break(100f);
        game.Frames(1);
        Assert.True(valuable.dollarValueCurrent < value);
        Color flash = Block(renderer).GetColor("_EmissionColor");
        Assert.True(flash.r > 2f && flash.g < .5f, flash.ToString());
        game.Frames(30);
        Color after = Block(renderer).GetColor("_EmissionColor");
        Assert.Equal(after.r, after.g, 3);
        grabber.Release();
        game.Frames(30);
        Assert.False(renderer.HasPropertyBlock());

        Set(game, false, Plugin.Instance.Effects);
        Assert.Equal("PhysAudio - Plastic Big", valuable.audioPreset.name);
        Assert.Same(valuable.audioPreset, detector.impactAudio);
        Assert.Equal("VBR Cashout Terminal", MeshName(crate));
        Set(game, true, Plugin.Instance.Effects);
        Assert.Equal("PhysAudio - Metal Hollow Big", detector.impactAudio.name);
    }

    [Theory]
    [InlineData(Laptop, "VBR ASUS ROG Strix Scar 17", "VBR ASUS ROG Laptop Finish", "_EmissionMap", "VBR ASUS Laptop HDR RGB")]
    [InlineData(Computer, "VBR Gaming PC Tower", "VBR Gaming PC Finish", "_BumpMap", "VBR Gaming PC neutral normal")]
    public void ArcticLaptopAndComputerWearTheirModels(string prefab, string mesh, string material, string slot, string texture)
    {
        using var game = new Game();
        var valuable = Spawn(game, prefab);
        Assert.Equal(mesh, MeshName(valuable));
        Assert.Equal(material, Finish(valuable).name);
        Assert.Equal(texture, Finish(valuable).GetTexture(slot).name);
        Assert.True(Finish(valuable).IsKeywordEnabled("_EMISSION"));
    }

    [Fact]
    public void ArcticPhoneWearsTheIPhoneAndStillRingsWithGlowAndVibration()
    {
        using var game = new Game();
        var phone = Spawn(game, Phone);
        var renderer = Part<MeshRenderer>(phone);
        Assert.Equal("VBR iPhone 4s", MeshName(phone));
        Assert.Equal("VBR iPhone 4s Finish", renderer.sharedMaterial.name);

        phone.GetComponent<ValuablePhone>().Ring(2f);
        game.Frames(10);
        Assert.Equal("VBR iPhone 4s", MeshName(phone));
        Assert.Equal("VBR iPhone 4s Finish (Instance)", renderer.sharedMaterial.name);
        Assert.Equal("VBR iPhone 4s base", renderer.sharedMaterial.mainTexture.name);
        Assert.True(renderer.sharedMaterial.IsKeywordEnabled("_EMISSION"));
        Assert.NotEqual(Vector3.zero, renderer.transform.localPosition);

        // Off while the ringing holds its own copy of the finish: the game's mesh and material come back.
        Set(game, false, Plugin.Instance.ArcticPhoneModel);
        Assert.Equal(Phone, MeshName(phone));
        Assert.Equal(Phone + " Material (Instance)", renderer.sharedMaterial.name);
        Set(game, true, Plugin.Instance.ArcticPhoneModel);
        Assert.Equal("VBR iPhone 4s Finish (Instance)", renderer.sharedMaterial.name);
    }

    [Fact]
    public void FortniteChestHasItsAuraAndPlaysItsAmbientOnlyInTheMainStateWithSoundEffects()
    {
        using var game = new Game();
        var chest = Spawn(game, Chest);
        Assert.Equal("VBR Fortnite Chest", MeshName(chest));
        Assert.Equal("VBR Fortnite Chest Finish", Finish(chest).name);
        var aura = chest.transform.Find("VBR Fortnite Chest Aura");
        foreach (string part in new[] { "Fortnite Corona", "Fortnite Glow", "Fortnite Smoke Main", "Fortnite Smoke Secondary" })
            Assert.True(aura.Find(part).GetComponent<MeshRenderer>().sharedMaterial, part);
        Assert.NotNull(aura.Find("Fortnite drifting haze").GetComponent<ParticleSystem>());
        Assert.Equal(LightType.Point, aura.Find("Fortnite TreasureLight").GetComponent<Light>().type);

        var source = chest.transform.Find("VBR Fortnite Chest Ambient").GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.True(source.loop);
        Assert.Equal("VBR/FortniteChestAmbient", source.clip.name);
        Assert.Same(AudioManager.instance.SoundMasterGroup, source.outputAudioMixerGroup);
        Set(game, false, Plugin.Instance.Effects);
        Assert.False(source.isPlaying);
        Set(game, true, Plugin.Instance.Effects);
        Assert.True(source.isPlaying);

        // A chest spawned while the next level loads stays silent until the game reaches its main state.
        RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
        var next = GameWorld.SpawnValuable(Chest, Vector3.one);
        game.Frames(1);
        var nextSource = next.transform.Find("VBR Fortnite Chest Ambient").GetComponent<AudioSource>();
        Assert.NotEqual(GameDirector.gameState.Main, GameDirector.instance.currentState);
        Assert.False(nextSource.isPlaying);
        game.Frames(10);
        Assert.Equal(GameDirector.gameState.Main, GameDirector.instance.currentState);
        Assert.True(nextSource.isPlaying);
    }

    [Fact]
    public void SledgeHammerWearsItsModelThroughThePropertyBlockKeepingItsMaterial()
    {
        using var game = new Game();
        var hammer = Spawn(game, Hammer);
        Assert.Equal("VBR Sledge Hammer", MeshName(hammer, "Mesh Healthy"));
        Assert.Equal("Sledgehammer", Finish(hammer, "Mesh Healthy").name);
        var block = Block(Part<MeshRenderer>(hammer, "Mesh Healthy"));
        Assert.Equal("VBR Sledge Hammer base.png", block.GetTexture("_BaseTexture").name);
        Assert.Equal("VBR Sledge Hammer smoothness.png", block.GetTexture("_SmoothnessTexture").name);
    }

    [Fact]
    public void WizardCauldronBoxBecomesAGrassBlockFillingItsCollider()
    {
        using var game = new Game();
        var box = Spawn(game, Box);
        Assert.Equal("VBR Minecraft Grass Block", MeshName(box, "Object/Mesh (Box)"));
        Assert.Equal("VBR Grass Block Surface", Finish(box, "Object/Mesh (Box)").name);
        Assert.Equal(FilterMode.Point, Finish(box, "Object/Mesh (Box)").mainTexture.filterMode);
        var hitbox = Part<BoxCollider>(box, "Object/Mesh (Box)/Semi Box Collider");
        Near(hitbox.center, Part<MeshFilter>(box, "Object/Mesh (Box)").sharedMesh.bounds.center);
        Near(hitbox.size, Part<MeshFilter>(box, "Object/Mesh (Box)").sharedMesh.bounds.size);
    }

    [Fact]
    public void ManorClownBecomesTheJokerWhoseHeadGlowsWhileTheTrapLightsTheNose()
    {
        using var game = new Game();
        var clown = Spawn(game, Clown);
        Assert.Equal("VBR Balatro Joker Head", MeshName(clown, "Object/Mesh/Head"));
        Assert.Equal("VBR Balatro Joker Collar", MeshName(clown, "Object/Mesh/Arms"));
        Assert.Equal("VBR Balatro Joker", Finish(clown, "Object/Mesh/Arms").name);
        Assert.True(Part<MeshRenderer>(clown, "Object/Mesh/Body").forceRenderingOff);
        Assert.True(Part<MeshRenderer>(clown, "Object/Mesh/Nose").forceRenderingOff);

        var head = Part<MeshRenderer>(clown, "Object/Mesh/Head");
        clown.GetComponent<ClownTrap>().TrapStart(.5f);
        game.Frames(2);
        Assert.Equal(new Color(.7f, .14f, .06f), Block(head).GetColor("_EmissionColor"));
        game.Frames(40);
        Assert.Equal(new Color(.13f, .13f, .13f), Block(head).GetColor("_EmissionColor"));
    }

    [Fact]
    public void ManorPaintingShowsThePhotoWithoutTouchingTheSharedMaterial()
    {
        using var game = new Game();
        var painting = Spawn(game, Painting);
        var canvas = Part<MeshRenderer>(painting, "Object/Mesh/painting");
        Assert.Equal("VBR Manor Painting", Block(canvas).GetTexture("_MainTex").name);
        Assert.Equal("Painting_V_Furman", canvas.sharedMaterial.name);
        Assert.Equal("Painting_V_Furman", canvas.sharedMaterial.mainTexture.name);
    }

    [Fact]
    public void SwitchingOffRestoresTheGamesLookLiveAndOnReappliesWhileCollidersStayTheGames()
    {
        using var game = new Game();
        var spawned = Models.Select(model => Spawn(game, model.Prefab)).ToArray();
        string Colliders(GameObject go) => string.Join(";", go.GetComponentsInChildren<Collider>(true).Select(c => $"{c.name}{c.enabled}{c.isTrigger}{(c as BoxCollider)?.size}{(c as BoxCollider)?.center}"));
        for (int i = 0; i < Models.Length; i++) Assert.Equal(Colliders(GameWorld.ValuablePrefab(Models[i].Prefab)), Colliders(spawned[i]));

        Set(game, false, Switches);
        for (int i = 0; i < Models.Length; i++)
        {
            var prefab = GameWorld.ValuablePrefab(Models[i].Prefab);
            Assert.Same(Part<MeshFilter>(prefab, Models[i].Part).sharedMesh, Part<MeshFilter>(spawned[i], Models[i].Part).sharedMesh);
            Assert.Same(Finish(prefab, Models[i].Part), Finish(spawned[i], Models[i].Part));
            Assert.False(Part<MeshRenderer>(spawned[i], Models[i].Part).HasPropertyBlock(), Models[i].Prefab);
        }
        var clown = spawned[Array.FindIndex(Models, m => m.Prefab == Clown)];
        Assert.Equal("Arms", MeshName(clown, "Object/Mesh/Arms"));
        Assert.False(Part<MeshRenderer>(clown, "Object/Mesh/Nose").forceRenderingOff);
        var chest = spawned[1];
        Assert.False(chest.transform.Find("VBR Fortnite Chest Aura").gameObject.activeSelf);
        Assert.False(chest.transform.Find("VBR Fortnite Chest Ambient").gameObject.activeSelf);
        Assert.Equal("PhysAudio - Plastic Big", spawned[0].GetComponent<ValuableObject>().audioPreset.name);

        Set(game, true, Switches);
        for (int i = 0; i < Models.Length; i++)
            Assert.True(MeshName(spawned[i], Models[i].Part).StartsWith("VBR") || Part<MeshRenderer>(spawned[i], Models[i].Part).HasPropertyBlock(), Models[i].Prefab);
        Assert.True(chest.transform.Find("VBR Fortnite Chest Aura").gameObject.activeSelf);
    }

    [Fact]
    public void ModelsAreFittedToTheGamesBoundsAndColliders()
    {
        Vector3 size = new(2, .1f, 4), centre = new(5, 5, 5);
        using var game = new Game(folder =>
        {
            foreach (string path in new[] { "arctic-laptop/laptop", "arctic-computer/computer", "arctic-phone/phone", "fortnite-chest/chest" })
                File.WriteAllBytes(Path.Combine(folder, "models", path + ".mesh"), ModelFile(size, centre));
            File.WriteAllBytes(Path.Combine(folder, "models", "cashout", "terminal.mesh"), ModelFile(size, centre, true));
        });
        foreach (var (prefab, floor) in new[] { (Wide, false), (Phone, false), (Laptop, true), (Computer, true) })
        {
            Bounds target = Part<MeshFilter>(GameWorld.ValuablePrefab(prefab)).sharedMesh.bounds, fitted = Part<MeshFilter>(Spawn(game, prefab)).sharedMesh.bounds;
            float scale = Mathf.Min(target.size.x / size.x, Mathf.Min(target.size.y / size.y, target.size.z / size.z));
            Near(size * scale, fitted.size);
            Near(floor ? new Vector3(target.center.x, target.min.y + size.y * scale / 2, target.center.z) : target.center, fitted.center);
        }

        // The chest sits on the bottom of its collider box (1×2×1 from y 0, scale 0.25); its mesh part is raised by 0.1.
        var chestPrefab = GameWorld.ValuablePrefab(Chest);
        var collider = Part<BoxCollider>(chestPrefab, "Object/Valuable Collider");
        collider.size = new Vector3(1, 2, 1);
        collider.center = Vector3.up;
        chestPrefab.transform.Find("Object/Mesh").localPosition = new Vector3(0, .1f, 0);
        Bounds chest = Part<MeshFilter>(Spawn(game, Chest)).sharedMesh.bounds;
        Near(new Vector3(.5f, .025f, 1), chest.size);
        Near(new Vector3(0, .0125f - .1f, 0), chest.center);

        // The grass block (a unit cube) is stretched to the collider's box, its position and scale included.
        var hitbox = Part<BoxCollider>(GameWorld.ValuablePrefab(Box), "Object/Mesh (Box)/Semi Box Collider");
        hitbox.size = new Vector3(.4f, .6f, .5f);
        hitbox.transform.localPosition = new Vector3(0, .05f, 0);
        hitbox.transform.localScale = new Vector3(1, 2, 1);
        Bounds block = Part<MeshFilter>(Spawn(game, Box), "Object/Mesh (Box)").sharedMesh.bounds;
        Near(new Vector3(.4f, 1.2f, .5f), block.size);
        Near(new Vector3(0, .05f + hitbox.center.y * 2, 0), block.center);
    }

    [Fact]
    public void MalformedOrMissingModelFilesWarnAndLeaveTheGamesLook()
    {
        var nan = BitConverter.GetBytes(float.NaN);
        var cases = new[]
        {
            new (string File, Func<byte[]> Bytes, string Warning)[]
            {
                ("cashout/terminal.mesh", () => Patch(Good(true), -2, BitConverter.GetBytes((ushort)8)), "Cashout cooler model: Invalid Cashout triangle index."),
                ("arctic-laptop/laptop.mesh", () => Patch(Good(), 24, BitConverter.GetBytes(2f)), "ASUS Arctic Laptop model: Invalid laptop normal."),
                ("arctic-computer/computer.mesh", () => Patch(Good(), 12, nan), "gaming PC model: Non-finite PC vertex."),
                ("fortnite-chest/chest.mesh", () => Good(true), "Fortnite chest cooler model: Invalid chest mesh header."),
                ("arctic-phone/phone.mesh", () => Good().Append((byte)0).ToArray(), "iPhone 4s model: Invalid VBR2 mesh length."),
                ("manor-clown/collar.mesh", () => Patch(Good(), -4, BitConverter.GetBytes(8)), "Manor Clown replacement unavailable: Invalid VBR2 mesh index."),
                ("sledge-hammer/hammer.mesh", () => Patch(Good(), 40, nan), "Sledge Hammer replacement unavailable: Non-finite VBR2 vertex."),
                ("wizard-cauldron-box/block.mesh", () => Patch(Good(), 28, BitConverter.GetBytes(0f)), "Wizard Cauldron Box replacement unavailable: Invalid VBR2 mesh normal."),
                ("../textures/manor_painting.png", () => Encoding.ASCII.GetBytes("not a png"), "Manor Painting replacement unavailable: Invalid Manor Painting PNG"),
            },
            new (string, Func<byte[]>, string)[]
            {
                ("cashout/base.png", null, "Could not load the Cashout cooler model: Could not find file"),
                ("arctic-laptop/rgb-mask.png", () => new Texture2D(4, 4).EncodeToPNG(), "Laptop RGB mask size mismatch."),
                ("arctic-computer/computer.mesh", () => Patch(Good(), 4, BitConverter.GetBytes(2)), "Invalid PC mesh size."),
                ("fortnite-chest/effects/sprites.fxmesh", () => Patch(File.ReadAllBytes(Path.Combine(GameHost.RepositoryRoot, "assets/models/fortnite-chest/effects/sprites.fxmesh")), 16, nan), "Fortnite chest aura: Invalid chest FX coordinate."),
                ("fortnite-chest/ambient.wav", null, "Chest ambient loop could not load"),
                ("arctic-phone/base.png", () => new byte[8], "Invalid phone texture base"),
                ("manor-clown/joker.png", () => new byte[8], "Invalid Joker atlas."),
                ("sledge-hammer/normal.png", () => new byte[8], "Invalid hammer texture normal.png"),
                ("wizard-cauldron-box/grass.png", null, "Wizard Cauldron Box replacement unavailable: Could not find file"),
                ("../textures/manor_painting.png", null, "Manor Painting replacement unavailable: Could not find file"),
            },
        };
        foreach (var faults in cases)
        {
            using var game = new Game(folder =>
            {
                foreach (var (file, bytes, _) in faults)
                {
                    string path = Path.Combine(folder, "models", file);
                    if (bytes == null) File.Delete(path); else File.WriteAllBytes(path, bytes());
                }
            });
            var spawned = Models.Select(model => Spawn(game, model.Prefab)).ToArray();
            game.Frames(5);
            foreach (var (_, _, warning) in faults) Assert.True(game.Logged(warning), warning + "\n" + string.Join("\n", game.Log));
            for (int i = 0; i < Models.Length; i++)
            {
                bool chestWithoutAura = faults == cases[1] && Models[i].Prefab == Chest;
                Assert.Equal(!chestWithoutAura, Part<MeshFilter>(GameWorld.ValuablePrefab(Models[i].Prefab), Models[i].Part).sharedMesh == Part<MeshFilter>(spawned[i], Models[i].Part).sharedMesh);
                Assert.False(Part<MeshRenderer>(spawned[i], Models[i].Part).HasPropertyBlock(), Models[i].Prefab);
            }
            if (faults == cases[1]) Assert.Null(spawned[1].transform.Find("VBR Fortnite Chest Aura"));
        }
    }
}
