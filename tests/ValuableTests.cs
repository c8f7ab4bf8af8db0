// Valuable and item models; the rules they rest on: model file checks, fitting to bounds, restore on off.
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
    /// <summary>
    /// The hammer is an item, not a valuable, so Spawn takes a separate path for it.
    /// </summary>
    const string Wide = "Valuable Arctic Sample Cooler Wide", Chest = "Valuable Arctic Sample Cooler", Laptop = "Valuable Arctic Laptop",
        Computer = "Valuable Arctic Computer", Phone = "Valuable Arctic Phone", Hammer = "Item Melee Sledge Hammer",
        Box = "Valuable Wizard Cauldron Box", Clown = "Valuable Manor Clown", Painting = "Valuable Manor Painting";

    // Each model's swapped part (the clown's head stands for its parts).
    static readonly (string Prefab, string Part)[] Models = { (Wide, "Object/Mesh"), (Chest, "Object/Mesh"), (Laptop, "Object/Mesh"),
        (Computer, "Object/Mesh"), (Phone, "Object/Mesh"), (Hammer, "Mesh Healthy"), (Box, "Object/Mesh (Box)"), (Clown, "Object/Mesh/Head"), (Painting, "Object/Mesh/painting") };

    /// <summary>
    /// One switch per model, in the same order as Models, so toggling this whole array turns every
    /// model off or on.
    /// </summary>
    static ConfigEntry<bool>[] Switches(Plugin p) => new[] { p.CashoutCoolerModel, p.FortniteChestModel, p.ArcticLaptopModel,
        p.ArcticComputerModel, p.ArcticPhoneModel, p.SledgeHammerModel, p.WizardCauldronBoxModel, p.ManorClownModel, p.ManorPaintingArt };

    static GameObject Spawn(Game game, string prefab)
    {
        // Two frames run after spawning so the plug-in can apply its model before the caller
        // inspects the object.
        var spawned = prefab == Hammer ? GameWorld.SpawnSledgeHammer(Vector3.one) : GameWorld.SpawnValuable(prefab, Vector3.one);
        game.Frames(2); return spawned;
    }
    /// <summary>
    /// Find returns null for a missing path, so a wrong path fails here with a null reference
    /// rather than an assertion.
    /// </summary>
    static T Part<T>(GameObject go, string path = "Object/Mesh") where T : Component => go.transform.Find(path).GetComponent<T>();
    static string MeshName(GameObject go, string path = "Object/Mesh") => Part<MeshFilter>(go, path).sharedMesh.name;
    static Material Finish(GameObject go, string path = "Object/Mesh") => Part<MeshRenderer>(go, path).sharedMaterial;

    /// <summary>
    /// Copies the renderer's current property block into a new one, so reading it cannot change the
    /// renderer.
    /// </summary>
    static MaterialPropertyBlock Block(Renderer renderer) { var block = new MaterialPropertyBlock(); renderer.GetPropertyBlock(block); return block; }
    /// <summary>
    /// Vectors are compared by the length of their difference, with a tolerance of 1e-4 for float
    /// rounding.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"{expected} != {actual}");
    /// <summary>
    /// Every entry is set before the frames run, so all changes are applied together in one
    /// two-frame step.
    /// </summary>
    static void Set(Game game, bool value, params ConfigEntry<bool>[] entries) { foreach (var entry in entries) entry.Value = value; game.Frames(2); }

    // A box mesh of 8 vertices (unit normals, indices 0..7) in the VBR1 (16-bit indices) or VBR2/chest layout.
    static byte[] ModelFile(Vector3 size, Vector3 centre, bool vbr1 = false)
    {
        // Layout: 4-byte magic, vertex count 8, index count 36, then 8 vertices of 8 floats
        // (position, a unit y normal, two zeros), then 36 indices as ushort for VBR1 or int
        // otherwise; that is 340 bytes for VBR1 and 412 for VBR2.
        var writer = new BinaryWriter(new MemoryStream());
        writer.Write(Encoding.ASCII.GetBytes(vbr1 ? "VBR1" : "VBR2")); writer.Write(8); writer.Write(36);
        // Bits 0, 1 and 2 of i choose the low or high face on x, y and z; for example i = 5
        // (binary 101) puts the vertex at centre + (0.5, -0.5, 0.5) × size.
        for (int i = 0; i < 8; i++)
            foreach (float f in new[] { centre.x + ((i & 1) - .5f) * size.x, centre.y + ((i >> 1 & 1) - .5f) * size.y, centre.z + ((i >> 2 & 1) - .5f) * size.z, 0, 1, 0, 0, 0 })
                writer.Write(f);
        // i % 8 repeats 0..7, so every index is in range until a check below overwrites the last
        // one with 8.
        for (int i = 0; i < 36; i++) { if (vbr1) writer.Write((ushort)(i % 8)); else writer.Write(i % 8); }
        return ((MemoryStream)writer.BaseStream).ToArray();
    }

    /// <summary>
    /// A negative offset counts back from the end; the array is changed in place and returned so
    /// calls can be nested.
    /// </summary>
    static byte[] Patch(byte[] bytes, int at, byte[] value) { value.CopyTo(bytes, at < 0 ? bytes.Length + at : at); return bytes; }
    static byte[] Good(bool vbr1 = false) => ModelFile(Vector3.one, Vector3.zero, vbr1);

    [Fact]
    public void CashoutCoolerGlowsWhileHeldFlashesOnValueLossAndTakesTheSnowBikeMetalAudio()
    {
        using var game = new Game();
        // The wide cooler is the cashout model, which takes a metal audio preset in place of the
        // game's one.
        var crate = Spawn(game, Wide);
        var renderer = Part<MeshRenderer>(crate);
        var valuable = crate.GetComponent<ValuableObject>();
        var detector = crate.GetComponent<PhysGrabObjectImpactDetector>();
        Assert.Equal("VBR Cashout Terminal", MeshName(crate));
        Assert.Equal("PhysAudio - Metal Hollow Big", valuable.audioPreset.name);
        Assert.Same(valuable.audioPreset, detector.impactAudio);
        // The loss happens before anyone holds the crate, so it must leave no property block and
        // produce no flash.
        detector.Break(50f); game.Frames(1);
        Assert.False(renderer.HasPropertyBlock()); // dark while nobody holds it, and a loss then does not flash

        var grabber = GameWorld.SpawnLocalPlayer(Vector3.zero).physGrabber;
        grabber.Grab(crate.GetComponent<PhysGrabObject>());
        game.Frames(60);
        Color held = Block(renderer).GetColor("_EmissionColor");
        // After 60 held frames the emission is bright (red above 1.2) with equal red and blue.
        Assert.True(held.r > 1.2f && held.r == held.b, held.ToString());
        detector.Break(100f); game.Frames(1);
        Color flash = Block(renderer).GetColor("_EmissionColor");
        // A loss while held must flash red-heavy: red above 2 and green below 0.5.
        Assert.True(flash.r > 2f && flash.g < .5f, flash.ToString());
        game.Frames(30);
        // Thirty frames later red and green match to three decimals, so the flash has faded back
        // to the held glow.
        Assert.Equal(Block(renderer).GetColor("_EmissionColor").r, Block(renderer).GetColor("_EmissionColor").g, 3);
        grabber.Release(); game.Frames(30);
        // Releasing the crate and waiting 30 frames must remove the property block entirely.
        Assert.False(renderer.HasPropertyBlock());

        // With Effects off the game's plastic preset returns, and the detector must hold the same
        // preset object as the valuable.
        Set(game, false, Plugin.Instance.Effects);
        Assert.Equal("PhysAudio - Plastic Big", valuable.audioPreset.name);
        Assert.Same(valuable.audioPreset, detector.impactAudio);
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
    }

    [Fact]
    public void ArcticPhoneWearsTheIPhoneAndStillRingsWithGlowAndVibration()
    {
        using var game = new Game();
        var phone = Spawn(game, Phone);
        var renderer = Part<MeshRenderer>(phone);
        Assert.Equal("VBR iPhone 4s Finish", renderer.sharedMaterial.name);
        // The phone is made to ring before the checks, so the swapped mesh and finish are tested
        // while its glow and vibration run.
        phone.GetComponent<ValuablePhone>().Ring(2f);
        game.Frames(10);
        Assert.Equal("VBR iPhone 4s", MeshName(phone));
        Assert.Equal("VBR iPhone 4s base", renderer.sharedMaterial.mainTexture.name);
        Assert.True(renderer.sharedMaterial.IsKeywordEnabled("_EMISSION"));
        // A non-zero local position shows the mesh part was moved to seat the new model.
        Assert.NotEqual(Vector3.zero, renderer.transform.localPosition);

        // Off while the ringing holds its own copy of the finish: the game's mesh and material come back.
        Set(game, false, Plugin.Instance.ArcticPhoneModel);
        Assert.Equal(Phone, MeshName(phone));
        // The "(Instance)" names show the ringing's own material copy is handed back to the game's
        // material, and made again from the finish on switching back.
        Assert.Equal(Phone + " Material (Instance)", renderer.sharedMaterial.name);
        Set(game, true, Plugin.Instance.ArcticPhoneModel);
        Assert.Equal("VBR iPhone 4s Finish (Instance)", renderer.sharedMaterial.name);
    }

    [Fact]
    public void FortniteChestHasItsAuraAndPlaysItsAmbientOnlyInTheMainStateWithSoundEffects()
    {
        using var game = new Game();
        var chest = Spawn(game, Chest);
        Assert.Equal("VBR Fortnite Chest Finish", Finish(chest).name);
        var aura = chest.transform.Find("VBR Fortnite Chest Aura");
        // Finish is called with a path under the aura, so each named part must exist and have a
        // material.
        foreach (string part in new[] { "Corona", "Glow", "Smoke Main", "Smoke Secondary" }) Assert.True(Finish(aura.gameObject, "Fortnite " + part), part);
        Assert.NotNull(aura.Find("Fortnite drifting haze").GetComponent<ParticleSystem>());
        Assert.Equal(LightType.Point, aura.Find("Fortnite TreasureLight").GetComponent<Light>().type);

        var source = chest.transform.Find("VBR Fortnite Chest Ambient").GetComponent<AudioSource>();
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal("VBR/FortniteChestAmbient", source.clip.name);
        Assert.Same(AudioManager.instance.SoundMasterGroup, source.outputAudioMixerGroup);
        // The ambient loop follows the Effects switch live: it stops when the switch goes off and
        // starts again when it comes back on.
        Set(game, false, Plugin.Instance.Effects); Assert.False(source.isPlaying);
        Set(game, true, Plugin.Instance.Effects); Assert.True(source.isPlaying);

        // A chest spawned while the next level loads stays silent until the game reaches its main state.
        RunManager.instance.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
        // This chest spawns after a level change begins, while the game is not yet in its main
        // state.
        var next = GameWorld.SpawnValuable(Chest, Vector3.one);
        game.Frames(1);
        var nextSource = next.transform.Find("VBR Fortnite Chest Ambient").GetComponent<AudioSource>();
        // After one frame neither condition may hold: the game is not in its main state and the
        // loop is not playing.
        Assert.False(GameDirector.instance.currentState == GameDirector.gameState.Main || nextSource.isPlaying);
        game.Frames(10);
        // Ten frames later both must hold, so the loop starts only once the main state is reached.
        Assert.True(GameDirector.instance.currentState == GameDirector.gameState.Main && nextSource.isPlaying);
    }

    [Fact]
    public void SledgeHammerWearsItsModelThroughThePropertyBlockKeepingItsMaterial()
    {
        using var game = new Game();
        var hammer = Spawn(game, Hammer);
        Assert.Equal("VBR Sledge Hammer", MeshName(hammer, "Mesh Healthy"));
        // The game's Sledgehammer material stays on the renderer; the new textures reach it only
        // through the property block.
        Assert.Equal("Sledgehammer", Finish(hammer, "Mesh Healthy").name);
        var block = Block(Part<MeshRenderer>(hammer, "Mesh Healthy"));
        Assert.Equal("VBR Sledge Hammer base.png", block.GetTexture("_BaseTexture").name);
        Assert.Equal("VBR Sledge Hammer smoothness.png", block.GetTexture("_SmoothnessTexture").name);
    }

    [Fact]
    public void WizardCauldronBoxBecomesAGrassBlock()
    {
        using var game = new Game();
        var box = Spawn(game, Box);
        Assert.Equal("VBR Minecraft Grass Block", MeshName(box, "Object/Mesh (Box)"));
        Assert.Equal("VBR Grass Block Surface", Finish(box, "Object/Mesh (Box)").name);
        // Point filtering keeps the grass texture's texels sharp.
        Assert.Equal(FilterMode.Point, Finish(box, "Object/Mesh (Box)").mainTexture.filterMode);
    }

    [Fact]
    public void ManorClownBecomesTheJokerWhoseHeadGlowsWhileTheTrapLightsTheNose()
    {
        using var game = new Game();
        var clown = Spawn(game, Clown);
        Assert.Equal("VBR Balatro Joker Head", MeshName(clown, "Object/Mesh/Head"));
        Assert.Equal("VBR Balatro Joker Collar", MeshName(clown, "Object/Mesh/Arms"));
        // Body and nose are hidden with forceRenderingOff rather than removed, so switching off
        // can show them again.
        Assert.True(Part<MeshRenderer>(clown, "Object/Mesh/Body").forceRenderingOff && Part<MeshRenderer>(clown, "Object/Mesh/Nose").forceRenderingOff);

        var head = Part<MeshRenderer>(clown, "Object/Mesh/Head");
        // After 2 frames of the trap the head glows a warm red; after 40 more it settles to a dim
        // grey.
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
        // The photo lives only in the property block, so the shared material still has the game's
        // painting texture.
        Assert.Equal("Painting_V_Furman", canvas.sharedMaterial.mainTexture.name);
    }

    [Fact]
    public void SwitchingOffRestoresTheGamesLookLiveAndOnReappliesWhileCollidersStayTheGames()
    {
        using var game = new Game();
        var spawned = Models.Select(model => Spawn(game, model.Prefab)).ToArray();
        // A collider signature of name, enabled, trigger flag and box size and centre, so any
        // change to colliders shows up as a string difference.
        string Colliders(GameObject go) => string.Join(";", go.GetComponentsInChildren<Collider>(true).Select(c => $"{c.name}{c.enabled}{c.isTrigger}{(c as BoxCollider)?.size}{(c as BoxCollider)?.center}"));
        for (int i = 0; i < Models.Length; i++) Assert.Equal(Colliders(GameWorld.ValuablePrefab(Models[i].Prefab)), Colliders(spawned[i]));

        Set(game, false, Switches(Plugin.Instance));
        for (int i = 0; i < Models.Length; i++)
        {
            var (prefab, part) = (GameWorld.ValuablePrefab(Models[i].Prefab), Models[i].Part);
            // With the switches off, each swapped part must hold the prefab's own mesh and
            // material objects, not equal copies, and no property block.
            Assert.Same(Part<MeshFilter>(prefab, part).sharedMesh, Part<MeshFilter>(spawned[i], part).sharedMesh);
            Assert.Same(Finish(prefab, part), Finish(spawned[i], part));
            Assert.False(Part<MeshRenderer>(spawned[i], part).HasPropertyBlock(), Models[i].Prefab);
        }
        // Index 7 is the clown; its nose must be shown again when its switch is off.
        Assert.False(Part<MeshRenderer>(spawned[7], "Object/Mesh/Nose").forceRenderingOff);
        var chest = spawned[1];
        // Index 1 is the chest; neither its aura nor its ambient child may stay active.
        Assert.False(chest.transform.Find("VBR Fortnite Chest Aura").gameObject.activeSelf || chest.transform.Find("VBR Fortnite Chest Ambient").gameObject.activeSelf);
        Assert.Equal("PhysAudio - Plastic Big", spawned[0].GetComponent<ValuableObject>().audioPreset.name);

        Set(game, true, Switches(Plugin.Instance));
        for (int i = 0; i < Models.Length; i++)
            Assert.True(MeshName(spawned[i], Models[i].Part).StartsWith("VBR") || Part<MeshRenderer>(spawned[i], Models[i].Part).HasPropertyBlock(), Models[i].Prefab);
        Assert.True(chest.transform.Find("VBR Fortnite Chest Aura").gameObject.activeSelf);
    }

    [Fact]
    public void ModelsAreFittedToTheGamesBoundsAndColliders()
    {
        // A flat 2 × 0.1 × 4 box centred far from the origin, so fitting must both scale and move
        // it.
        Vector3 size = new(2, .1f, 4), centre = new(5, 5, 5);
        using var game = new Game(folder =>
        {
            // Only "cashout/terminal" starts with 'c', so it alone gets the VBR1 layout its reader
            // expects.
            foreach (string path in new[] { "cashout/terminal", "arctic-laptop/laptop", "arctic-computer/computer", "arctic-phone/phone", "fortnite-chest/chest" })
                File.WriteAllBytes(Path.Combine(folder, "models", path + ".mesh"), ModelFile(size, centre, path[0] == 'c'));
        });
        foreach (var (prefab, floor) in new[] { (Wide, false), (Phone, false), (Laptop, true), (Computer, true) })
        {
            Bounds target = Part<MeshFilter>(GameWorld.ValuablePrefab(prefab)).sharedMesh.bounds, fitted = Part<MeshFilter>(Spawn(game, prefab)).sharedMesh.bounds;
            // One uniform scale, the smallest of the three axis ratios, keeps the model's
            // proportions inside the target; for a 1 × 1 × 1 target the ratios are 0.5, 10 and
            // 0.25, giving 0.25.
            float scale = Mathf.Min(target.size.x / size.x, Mathf.Min(target.size.y / size.y, target.size.z / size.z));
            Near(size * scale, fitted.size);
            // The laptop and computer rest on the target's floor: the centre y is the target's
            // bottom plus half the fitted height. The cooler and phone are centred on the target.
            Near(floor ? new Vector3(target.center.x, target.min.y + size.y * scale / 2, target.center.z) : target.center, fitted.center);
        }

        // The chest sits on the bottom of its collider box (1×2×1 from y 0, scale 0.25); its mesh part is raised by 0.1.
        var collider = Part<BoxCollider>(GameWorld.ValuablePrefab(Chest), "Object/Valuable Collider");
        (collider.size, collider.center) = (new Vector3(1, 2, 1), Vector3.up);
        GameWorld.ValuablePrefab(Chest).transform.Find("Object/Mesh").localPosition = new Vector3(0, .1f, 0);
        Bounds chest = Part<MeshFilter>(Spawn(game, Chest)).sharedMesh.bounds;
        // Ratios 1/2, 2/0.1 and 1/4 give scale 0.25, so the size is 0.5 × 0.025 × 1.
        Near(new Vector3(.5f, .025f, 1), chest.size);
        // The collider's bottom is at y 1 − 1 = 0 and half the fitted height is 0.0125; the mesh
        // part is raised by 0.1, so that amount is taken back in its local space.
        Near(new Vector3(0, .0125f - .1f, 0), chest.center);

        // The grass block (a unit cube) is stretched to the collider's box, its position and scale included.
        var hitbox = Part<BoxCollider>(GameWorld.ValuablePrefab(Box), "Object/Mesh (Box)/Semi Box Collider");
        (hitbox.size, hitbox.transform.localPosition, hitbox.transform.localScale) = (new Vector3(.4f, .6f, .5f), new Vector3(0, .05f, 0), new Vector3(1, 2, 1));
        Bounds block = Part<MeshFilter>(Spawn(game, Box), "Object/Mesh (Box)").sharedMesh.bounds;
        // The collider size is multiplied by its local scale: 0.6 × 2 gives a height of 1.2.
        Near(new Vector3(.4f, 1.2f, .5f), block.size);
        // The centre is the collider's local position plus its centre scaled by the y scale of 2.
        Near(new Vector3(0, .05f + hitbox.center.y * 2, 0), block.center);
    }

    [Fact]
    public void MalformedOrMissingModelFilesWarnAndLeaveTheGamesLook()
    {
        // Eight zero bytes are not a valid PNG, and NaN is the non-finite value planted in a
        // vertex.
        byte[] nan = BitConverter.GetBytes(float.NaN), bad = new byte[8];
        // Each mesh reader (VBR1 cashout; laptop, computer and chest copies; the shared VBR2 reader) meets each check, a session a check.
        var meshes = new (string File, string Warning)[] { ("cashout/terminal", ""), ("arctic-laptop/laptop", ""), ("arctic-computer/computer", ""),
            ("fortnite-chest/chest", ""), ("arctic-phone/phone", "iPhone|"), ("manor-clown/head", "Clown|"), ("sledge-hammer/hammer", "Hammer|"), ("wizard-cauldron-box/block", "Wizard|") };
        var checks = new (Func<bool, byte[]> Bytes, string Messages)[]
        {
            (vbr1 => Good(!vbr1), "Invalid Cashout mesh header.|Invalid laptop mesh header.|Invalid PC mesh header.|Invalid chest mesh header.|Invalid VBR2 mesh header."),
            (vbr1 => Good(vbr1).Append((byte)0).ToArray(), "Invalid Cashout mesh size.|Invalid laptop mesh size.|Invalid PC mesh size.|Invalid chest mesh size.|Invalid VBR2 mesh length."),
            (vbr1 => vbr1 ? ModelFile(Vector3.zero, Vector3.zero, true) : Patch(Good(), 40, nan), "Invalid Cashout mesh bounds.|Non-finite laptop vertex.|Non-finite PC vertex.|Non-finite chest vertex.|Non-finite VBR2 vertex."),
            (vbr1 => Patch(Good(vbr1), 28, new byte[4]), "|Invalid laptop normal.|Invalid PC normal.|Invalid chest normal.|Invalid VBR2 mesh normal."),
            (vbr1 => vbr1 ? Patch(Good(true), -2, BitConverter.GetBytes((ushort)8)) : Patch(Good(), -4, BitConverter.GetBytes(8)), "Invalid Cashout triangle index.|Invalid laptop triangle.|Invalid PC triangle.|Invalid chest triangle.|Invalid VBR2 mesh index."),
        };
        // Each check is its own session. Mesh i takes message min(i, 4), so meshes from index 4 on
        // share the VBR2 message with their own prefix; an empty message becomes null, meaning no
        // warning is expected. Every session also breaks the painting texture.
        var sessions = checks.Select(check => meshes.Select((mesh, i) => (mesh.File + ".mesh", (Func<byte[]>)(() => check.Bytes(i == 0)), check.Messages.Split('|')[Math.Min(i, 4)] is { Length: > 0 } m ? mesh.Warning + m : null))
            .Append(("../textures/manor_painting.png", () => bad, "Invalid Manor Painting PNG")).ToList()).ToList();
        // Then missing or undecodable textures and sound, and a broken aura file beside a good chest.
        sessions.Add(new()
        {
            ("cashout/base.png", null, "Cashout cooler model: Could not find file"), ("arctic-laptop/rgb-mask.png", () => new Texture2D(4, 4).EncodeToPNG(), "Laptop RGB mask size mismatch."),
            ("arctic-computer/emission.png", null, "gaming PC model: Could not find file"), ("fortnite-chest/ambient.wav", null, "Chest ambient loop could not load"),
            ("fortnite-chest/effects/sprites.fxmesh", () => Good(), "Fortnite chest aura: Invalid chest FX header."),
            ("arctic-phone/base.png", () => bad, "Invalid phone texture base"), ("manor-clown/joker.png", () => bad, "Invalid Joker atlas."),
            ("sledge-hammer/normal.png", () => bad, "Invalid hammer texture normal.png"), ("wizard-cauldron-box/grass.png", null, "Box replacement unavailable: Could not find file"),
            ("../textures/manor_painting.png", null, "Painting replacement unavailable: Could not find file"),
        });
        foreach (var faults in sessions)
        {
            using var game = new Game(folder =>
            {
                foreach (var (file, bytes, _) in faults)
                    if (bytes == null) File.Delete(Path.Combine(folder, "models", file)); else File.WriteAllBytes(Path.Combine(folder, "models", file), bytes());
            });
            var spawned = Models.Select(model => Spawn(game, model.Prefab)).ToArray();
            game.Frames(5);
            // A warning holding "|" must be matched by one log line containing every part, such as
            // both "iPhone" and the VBR2 message.
            foreach (var (_, _, warning) in faults) Assert.True(warning == null || game.Log.Any(line => warning.Split('|').All(line.Contains)), warning);
            // Only the cashout reader takes a bad normal, and a good chest mesh swaps without its aura.
            string swapped = faults == sessions[^1] ? Chest : faults[0].Item3 == null ? Wide : null;
            for (int i = 0; i < Models.Length; i++)
            {
                // A part counts as swapped when its mesh is a different object from the prefab's;
                // exactly the chosen prefab must differ.
                Assert.Equal(Models[i].Prefab == swapped, Part<MeshFilter>(GameWorld.ValuablePrefab(Models[i].Prefab), Models[i].Part).sharedMesh != Part<MeshFilter>(spawned[i], Models[i].Part).sharedMesh);
                Assert.False(Part<MeshRenderer>(spawned[i], Models[i].Part).HasPropertyBlock(), Models[i].Prefab);
            }
            // No session may leave a chest aura, whether its mesh or its aura file was the broken
            // one.
            Assert.Null(spawned[1].transform.Find("VBR Fortnite Chest Aura"));
        }
    }
}
