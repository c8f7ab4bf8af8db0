// Rainbow Beamer, rainbow Wizard Staff and the dark fountain beam.
using System.Collections.Generic;
using System.Linq;
using BribeZa.Visuals;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace BribeZa.Tests;

/// <summary>
/// Drives a running game through the plugin's rainbow and dark-beam laser switches and checks
/// renderer state after set numbers of frames. Tints are read back through MaterialPropertyBlocks
/// rather than materials, so the tests can also show that shared materials stay untouched and that
/// switching off removes only what the plugin wrote. Colours are compared by wrapped hue gap, by
/// RGB distance, or exactly where the expected value is fixed. Every test builds its own Game in a
/// using block, spawns objects through GameWorld, advances frames, then flips a Plugin switch and
/// waits one frame before checking the restore.
/// </summary>
public class LaserTests
{
    /// <summary>
    /// Expected colour for the dark beam's shoot light, sparks, blaster body, cart hatch and cart
    /// lights while that beam is on.
    /// </summary>
    static readonly Color NeonBlue = new(0.18f, 0.65f, 1f);

    /// <summary>
    /// A negative index reads the renderer-wide block, and any other index reads the block for that
    /// material slot, which is where the hit mesh, sparks, swirl, body and hatch tints are checked.
    /// </summary>
    static MaterialPropertyBlock Block(Renderer renderer, int index = -1)
    {
        var block = new MaterialPropertyBlock();
        if (index < 0) renderer.GetPropertyBlock(block); else renderer.GetPropertyBlock(block, index);
        return block;
    }

    static float Hue(Color color) { Color.RGBToHSV(color, out var hue, out _, out _); return hue; }
    /// <summary>
    /// Hue distance on the colour wheel, wrapping at 1: hues 0.95 and 0.05 give d = 0.9 and a gap
    /// of min(0.9, 0.1) = 0.1. Because of the modulo, callers can pass a phase plus 0.5 that is
    /// above 1.
    /// </summary>
    static float HueGap(float a, float b) { var d = Mathf.Abs(a - b) % 1f; return Mathf.Min(d, 1f - d); }
    /// <summary>
    /// Euclidean RGB distance that ignores alpha; HDR components above 1 count in full, so two
    /// bright beam colours can be more than 1 apart.
    /// </summary>
    static float Distance(Color a, Color b) => Mathf.Sqrt((a.r - b.r) * (a.r - b.r) + (a.g - b.g) * (a.g - b.g) + (a.b - b.b) * (a.b - b.b));

    /// <summary>
    /// Index 0 is the 'Line' renderer and index 1 is 'Line Inside', both under the laser's enable
    /// object.
    /// </summary>
    static LineRenderer[] BeamLines(SemiLaser laser) =>
        new[] { "Line", "Line Inside" }.Select(name => laser.enableLaser.transform.Find(name).GetComponent<LineRenderer>()).ToArray();

    static bool Near(Color a, Color b) => Distance(a, b) < 0.01f;

    /// <summary>
    /// Covers one full hue cycle of the beamer: the beam is lit after 100 frames, its hue is half
    /// way round 30 frames later, and it is back where it started 30 frames after that, so a cycle
    /// spans 60 frames.
    /// </summary>
    [Fact]
    public void RainbowBeamerTintsBeamAndChargeGlowAndOffRemovesIt()
    {
        using var game = new Game();
        var beamer = GameWorld.SpawnBeamer(Vector3.zero).GetComponentInChildren<EnemyBeamer>(true);
        var lines = BeamLines(beamer.laser);
        // Shared material colours are captured before tinting and compared after switching off,
        // which shows the tint never reached the shared materials.
        var shared = lines.Select(line => line.sharedMaterial.GetColor("_Color")).ToArray();
        // Reads EnemyHealth's private instancedMaterials list; the test uses element 0 as the
        // material whose emission texture and colour carry the charge glow.
        var torso = AccessTools.FieldRefAccess<EnemyHealth, List<Material>>("instancedMaterials")(beamer.GetComponent<EnemyHealth>())[0];
        // Kept so the off check can require the same texture object back, not just an equal one.
        var ownGlow = torso.GetTexture("_EmissionTexture");
        game.Frames(100);
        Assert.True(beamer.laser.enableLaser.activeSelf);
        var first = Block(lines[0]).GetColor("_Color");
        // A component above 1 shows the beam tint is HDR-bright rather than a plain 0..1 colour.
        Assert.True(first.maxColorComponent > 1f);
        Assert.Equal(first, Block(lines[1]).GetColor("_Color"));
        Assert.True(Block(beamer.laser.hitTransform.GetComponentInChildren<MeshRenderer>(true), 0).HasColor("_Color"));
        // While tinted, the emission texture must be greyscale (r == g == b for every pixel) and
        // have at least one pixel brighter than 0.8, so the texture adds no hue of its own.
        var grey = ((Texture2D)torso.GetTexture("_EmissionTexture")).GetPixels();
        Assert.All(grey, c => Assert.True(c.r == c.g && c.g == c.b));
        Assert.Contains(grey, c => c.r > 0.8f);
        var charge = torso.GetColor("_EmissionColor");
        Assert.True(charge.maxColorComponent > 0.5f);
        // The charge glow must match the beam hue within 0.02, a looser bound than the 0.01
        // beam-to-beam checks.
        Assert.True(HueGap(Hue(charge), Hue(first)) < 0.02f);

        game.Frames(30);
        var half = Block(lines[0]).GetColor("_Color");
        // Half a cycle later the colour is more than 1 away in RGB and the hue is almost opposite:
        // a gap above 0.48, where 0.5 is the largest possible.
        Assert.True(Distance(first, half) > 1f);
        Assert.True(HueGap(Hue(first), Hue(half)) > 0.48f);
        game.Frames(30);
        Assert.True(HueGap(Hue(first), Hue(Block(lines[0]).GetColor("_Color"))) < 0.01f);

        Plugin.Instance.RainbowLaser.Value = false;
        game.Frames(1);
        // After one frame the _Color override is gone from both lines, the shared colours are
        // unchanged, and the torso gets back its own texture object and the emission colour held
        // in the beamer animation's private emissionColor field.
        Assert.All(lines, line => Assert.False(Block(line).HasColor("_Color")));
        Assert.Equal(shared, lines.Select(line => line.sharedMaterial.GetColor("_Color")).ToArray());
        Assert.Same(ownGlow, torso.GetTexture("_EmissionTexture"));
        Assert.Equal(AccessTools.FieldRefAccess<EnemyBeamerAnim, Color>("emissionColor")(beamer.anim), torso.GetColor("_EmissionColor"));
    }

    /// <summary>
    /// A single phase drives the beam, jewel emission, swirl particles and jewel light. It runs at
    /// 1/3 cycle per second when idle and at 1 cycle per second while shooting. A half turn takes
    /// 90 frames at the first rate and 30 frames at the second, which fits only a 1/60 s frame
    /// step.
    /// </summary>
    [Fact]
    public void RainbowStaffBeamJewelAndSwirlShareOnePhaseAndOffRestores()
    {
        using var game = new Game();
        var root = GameWorld.SpawnWizardStaff(Vector3.zero);
        var staff = root.GetComponent<ValuableWizardStaff>();
        var phase = root.GetComponent<StaffRainbowPhase>();
        var jewel = root.transform.Find("Object/Mesh/GameObject").GetComponent<MeshRenderer>();
        var light = jewel.transform.Find("Point Light").GetComponent<Light>();
        var swirl = root.transform.Find("Object/Mesh/Staff/Particle Swirl").GetComponent<ParticleSystemRenderer>();
        var line = BeamLines(staff.semiLaser)[0];
        var ownLight = light.color;
        game.Frames(1);
        var start = phase.Phase;
        game.Frames(90);
        Assert.Equal(1f / 3f, phase.CyclesPerSecond);
        // start + 0.5 can go past 1; HueGap wraps it.
        Assert.True(HueGap(phase.Phase, start + 0.5f) < 0.01f);
        var beam = Block(line).GetColor("_Color");
        Assert.True(beam.maxColorComponent > 1f);
        // Each of the four colours is compared with the phase value itself, so the phase is in hue
        // units from 0 to 1.
        foreach (var color in new[] { beam, Block(jewel).GetColor("_EmissionColor"), Block(swirl, 0).GetColor("_Color"), light.color })
            Assert.True(HueGap(Hue(color), phase.Phase) < 0.01f);

        // The phase is sampled again one frame after the shot, and the next 30 frames must cover
        // half a cycle at the faster rate while the laser is lit.
        staff.ShootLaser(2f);
        game.Frames(1);
        start = phase.Phase;
        game.Frames(30);
        Assert.Equal(1f, phase.CyclesPerSecond);
        Assert.True(staff.semiLaser.enableLaser.activeSelf);
        Assert.True(HueGap(phase.Phase, start + 0.5f) < 0.01f);
        Assert.True(HueGap(Hue(Block(line).GetColor("_Color")), phase.Phase) < 0.01f);

        Plugin.Instance.RainbowStaffLaser.Value = false;
        game.Frames(1);
        Assert.False(Block(line).HasColor("_Color"));
        Assert.False(Block(swirl, 0).HasColor("_Color"));
        // The jewel's block must be completely empty. The line and swirl checks only look at
        // _Color, and the light must return to the colour captured before any frame ran.
        Assert.True(Block(jewel).isEmpty);
        Assert.Equal(ownLight, light.color);
    }

    /// <summary>
    /// Checks one laser against the expected dark-beam state. When on, the added mesh beam is shown
    /// and both line renderers are forced off, the spot light is white, and the shoot light and
    /// sparks are blue. When off, the mesh is hidden, the lines render, both lights are orange-red
    /// (1, 0.3, 0.1) and the sparks block has no _Color. The impact and mote checks run only when
    /// on.
    /// </summary>
    static void AssertDarkBeam(SemiLaser laser, bool on)
    {
        Assert.Equal(on, laser.transform.Find("Dark Fountain beam").GetComponent<MeshRenderer>().enabled);
        Assert.All(BeamLines(laser), line => Assert.Equal(on, line.forceRenderingOff));
        Assert.Equal(on ? Color.white : new Color(1f, 0.3f, 0.1f), laser.laserSpotLight.color);
        var shootLight = laser.shootTransform.Find("Shoot Light").GetComponent<Light>();
        Assert.Equal(on ? NeonBlue : new Color(1f, 0.3f, 0.1f), shootLight.color);
        var sparks = laser.shootTransform.Find("Shoot Sparks").GetComponent<ParticleSystemRenderer>();
        Assert.Equal(on, Block(sparks, 0).HasColor("_Color"));
        if (!on) return;
        Assert.True(Near(NeonBlue, Block(sparks, 0).GetColor("_Color")));
        Assert.True(laser.hitTransform.Find("Dark Fountain impact").GetComponent<MeshRenderer>().enabled);
        // The motes must have live particles, not just an enabled system.
        Assert.True(laser.transform.Find("Dark Fountain motes").GetComponent<ParticleSystem>().particleCount > 0);
    }

    /// <summary>
    /// The handheld blaster and the cart cannon fire together, so one 75-frame wait covers both
    /// beams. The blaster body, cart hatch and cart lights are checked alongside the beams.
    /// </summary>
    [Fact]
    public void DarkFountainBeamRecoloursBothLasersBlasterBodyIconAndCartAndOffRestores()
    {
        using var game = new Game();
        var blaster = GameWorld.SpawnPhotonBlaster(Vector3.zero);
        var gun = blaster.GetComponent<ItemGunLaser>();
        var body = blaster.transform.Find("Mesh/Laser gun").GetComponent<MeshRenderer>();
        var attributes = blaster.GetComponent<ItemAttributes>();
        var cartObject = GameWorld.SpawnCartLaser(new Vector3(5f, 0f, 0f));
        var cart = cartObject.GetComponent<ItemCartLaser>();
        var cannon = cartObject.GetComponent<ItemCartCannonMain>();
        var hatch = cart.hatch1Left.GetComponent<MeshRenderer>();
        var meterLight = cartObject.transform.Find("Mesh/Buildup Meter/Meter Light").GetComponent<Light>();
        game.Frames(1);
        // The inventory spot is created after one frame and must already show the blue icon; pixel
        // 1 of the icon texture is hue-checked against NeonBlue.
        var spot = GameWorld.SpawnInventorySpot(attributes);
        Assert.Equal("Photon Blaster blue inventory icon", spot.currentEmoji.name);
        Assert.True(HueGap(Hue(spot.currentEmoji.texture.GetPixels()[1]), Hue(NeonBlue)) < 0.01f);

        blaster.GetComponent<ItemGun>().Shoot();
        cannon.Shoot();
        game.Frames(75);
        AssertDarkBeam(gun.semiLaser, true);
        AssertDarkBeam(cart.semiLaser, true);
        Assert.True(Near(NeonBlue, Block(body, 0).GetColor("_EmissionColor")));
        // The body block holds its own _MainTex, a different texture from the shared material's.
        Assert.NotSame(body.sharedMaterial.GetTexture("_MainTex"), Block(body, 0).GetTexture("_MainTex"));
        Assert.True(Near(NeonBlue, Block(hatch, 0).GetColor("_EmissionColor")));
        Assert.Equal(NeonBlue, meterLight.color);
        Assert.Equal(NeonBlue, cannon.mainLight.color);

        Plugin.Instance.DarkFountainBeam.Value = false;
        game.Frames(1);
        AssertDarkBeam(gun.semiLaser, false);
        AssertDarkBeam(cart.semiLaser, false);
        // After off, the blocks on the body and hatch slot 0 must be empty, the meter light
        // orange-red, the cannon light back to mainOnColor, and the spot back to the item's own
        // icon object.
        Assert.True(Block(body, 0).isEmpty);
        Assert.True(Block(hatch, 0).isEmpty);
        Assert.Equal(new Color(1f, 0.3f, 0.1f), meterLight.color);
        Assert.Equal(cannon.mainOnColor, cannon.mainLight.color);
        Assert.Same(attributes.icon, spot.currentEmoji);

        // A lit beam that hits nothing keeps the impact hidden.
        Plugin.Instance.DarkFountainBeam.Value = true;
        game.Frames(120);
        // After re-enabling and waiting 120 frames, LaserActive is called directly, without Shoot,
        // from the muzzle to the end of the gun's range, with false as its last argument.
        gun.semiLaser.LaserActive(gun.muzzleTransform.position, gun.muzzleTransform.position + gun.muzzleTransform.forward * gun.range, false);
        game.Frames(1);
        Assert.True(gun.semiLaser.transform.Find("Dark Fountain beam").GetComponent<MeshRenderer>().enabled);
        Assert.False(gun.semiLaser.hitTransform.Find("Dark Fountain impact").GetComponent<MeshRenderer>().enabled);
    }

    /// <summary>
    /// The plugin must merge into a block that already holds other values. A _Width of 0.3, set
    /// before the first frames, stays through tinting and through switching off, and the tint comes
    /// back one frame after switching on again.
    /// </summary>
    [Fact]
    public void BeamerOffKeepsOtherOverridesAndOnTintsAgain()
    {
        using var game = new Game();
        var laser = GameWorld.SpawnBeamer(Vector3.zero).GetComponentInChildren<EnemyBeamer>(true).laser;
        var line = BeamLines(laser)[0];
        var hit = laser.hitTransform.GetComponentInChildren<MeshRenderer>(true);
        var own = new MaterialPropertyBlock();
        own.SetFloat("_Width", 0.3f);
        line.SetPropertyBlock(own);
        game.Frames(2);
        Assert.True(Block(line).HasColor("_Color"));
        Assert.Equal(0.3f, Block(line).GetFloat("_Width"));

        Plugin.Instance.RainbowLaser.Value = false;
        game.Frames(1);
        Assert.False(Block(line).HasColor("_Color"));
        Assert.Equal(0.3f, Block(line).GetFloat("_Width"));
        // The hit mesh block held only the plugin's tint, so removing the tint leaves slot 0
        // empty.
        Assert.True(Block(hit, 0).isEmpty);

        Plugin.Instance.RainbowLaser.Value = true;
        game.Frames(1);
        Assert.True(Block(line).GetColor("_Color").maxColorComponent > 1f);
        Assert.True(Block(hit, 0).HasColor("_Color"));
    }

    /// <summary>
    /// The blue icon replaces only the blaster's own icon. Refreshing the UI keeps it, and an emoji
    /// the game sets afterwards is not overridden. A plain item that shares the same icon sprite
    /// still shows the original, so the swap depends on the item, not on the sprite.
    /// </summary>
    [Fact]
    public void IconSwapTakesOnlyTheBlasterOwnIconAndFollowsTheSwitch()
    {
        using var game = new Game();
        var attributes = GameWorld.SpawnPhotonBlaster(Vector3.zero).GetComponent<ItemAttributes>();
        var spot = GameWorld.SpawnInventorySpot(attributes);
        var blue = spot.currentEmoji;
        Assert.NotSame(attributes.icon, blue);
        spot.UpdateUI();
        Assert.Same(blue, spot.currentEmoji);
        // A separate 4x4 white sprite that the game sets as the spot's emoji.
        var other = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, Vector4.zero);
        spot.SetEmoji(other);
        Assert.Same(other, spot.currentEmoji);
        var plain = new GameObject("Item").AddComponent<ItemAttributes>();
        plain.icon = attributes.icon;
        Assert.Same(attributes.icon, GameWorld.SpawnInventorySpot(plain).currentEmoji);

        Plugin.Instance.DarkFountainBeam.Value = false;
        game.Frames(1);
        // Switching off shows the item's icon, and switching on again brings back the same blue
        // sprite object, not a newly built one.
        Assert.Same(attributes.icon, spot.currentEmoji);
        Plugin.Instance.DarkFountainBeam.Value = true;
        game.Frames(1);
        Assert.Same(blue, spot.currentEmoji);
    }
}
