// Stand-in for the game's enemy, laser weapon and wizard staff prefabs: inactive templates spawned as the game would.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public static partial class GameWorld
{
    private static readonly Dictionary<string, GameObject> enemyPrefabs = new Dictionary<string, GameObject>();

    public static GameObject EnemyPrefab(string name)
    {
        if (enemyPrefabs.TryGetValue(name, out var prefab) && prefab) return prefab;
        prefab = name switch
        {
            "Enemy - Beamer" => EnemyKit.Beamer(),
            "Enemy - Thin Man" => EnemyKit.ThinMan(),
            "Enemy - Valuable Thrower" => EnemyKit.Rugrat(),
            "Valuable Wizard Staff" => EnemyKit.WizardStaff(),
            "Item Gun Laser" => EnemyKit.PhotonBlaster(),
            "Item Cart Laser" => EnemyKit.CartLaser(),
            _ => null
        };
        return enemyPrefabs[name] = prefab;
    }

    public static GameObject SpawnEnemy(string name, Vector3 position)
    {
        var enemy = EnemyKit.Place(EnemyPrefab(name), position);
        enemy.GetComponent<EnemyParent>().Spawn();
        return enemy;
    }

    public static GameObject SpawnBeamer(Vector3 position) => SpawnEnemy("Enemy - Beamer", position);
    public static GameObject SpawnThinMan(Vector3 position) => SpawnEnemy("Enemy - Thin Man", position);
    public static GameObject SpawnRugrat(Vector3 position) => SpawnEnemy("Enemy - Valuable Thrower", position);
    public static GameObject SpawnWizardStaff(Vector3 position) => EnemyKit.Place(EnemyPrefab("Valuable Wizard Staff"), position);
    public static GameObject SpawnPhotonBlaster(Vector3 position) => EnemyKit.Place(EnemyPrefab("Item Gun Laser"), position);
    public static GameObject SpawnCartLaser(Vector3 position) => EnemyKit.Place(EnemyPrefab("Item Cart Laser"), position);

    public static InventorySpot SpawnInventorySpot(ItemAttributes item)
    {
        var spot = new GameObject("Inventory Spot").AddComponent<InventorySpot>();
        spot.EquipItem(item);
        return spot;
    }
}

file static class EnemyKit
{
    public static GameObject Place(GameObject prefab, Vector3 position)
    {
        var spawned = Object.Instantiate(prefab, position, Quaternion.identity);
        spawned.SetActive(true);
        return spawned;
    }

    static Transform Node(Transform parent, string name, Vector3 position = default)
    {
        var node = new GameObject(name).transform;
        if (parent) node.SetParent(parent, false);
        node.localPosition = position;
        return node;
    }

    static MeshRenderer Part(Transform parent, string name, Material material, Vector3 position = default)
    {
        var node = Node(parent, name, position);
        node.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
        var renderer = node.gameObject.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    static Material Mat(string name, Color color, string shader = "Standard")
    {
        var material = new Material(Shader.Find(shader)) { name = name };
        material.SetColor("_Color", color);
        return material;
    }

    static Texture2D Tex(string name, Color color)
    {
        var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
        var pixels = new Color[16];
        for (int i = 0; i < 16; i++) pixels[i] = i % 5 == 0 ? Color.black : color;
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    static Material Glow(string name, Color color, string texture, string emission, string emissionProperty = "_EmissionMap")
    {
        var material = Mat(name, Color.white);
        material.SetTexture("_MainTex", Tex(texture, color));
        material.SetTexture(emissionProperty, Tex(emission, color));
        material.SetColor("_EmissionColor", color);
        return material;
    }

    static Light Lamp(Transform parent, string name, Color color, Vector3 position = default)
    {
        var light = Node(parent, name, position).gameObject.AddComponent<Light>();
        light.color = color;
        return light;
    }

    static ParticleSystem Particles(Transform parent, string name, Material material, Vector3 position = default)
    {
        var node = Node(parent, name, position).gameObject;
        var system = node.AddComponent<ParticleSystem>();
        var renderer = node.GetComponent<ParticleSystemRenderer>() ?? node.AddComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = material;
        system.Stop();
        return system;
    }

    static Material Spark() { var m = Mat("Cart Laser Spark", new Color(1f, 0.4f, 0.2f), "Particles/Standard Unlit"); m.SetTexture("_MainTex", Tex("Spark", Color.white)); return m; }
    static Material Inside() { var m = Mat("Cart Laser Inside", new Color(1f, 0.2f, 0.1f), "Particles/Standard Unlit"); m.SetTexture("_MainTex", Tex("Inside", Color.white)); return m; }
    static Material Smoke() { var m = Mat("Cart Laser Smoke", new Color(0.5f, 0.5f, 0.5f, 0.6f), "Particles/Standard Unlit"); m.SetTexture("_MainTex", Tex("Smoke", Color.white)); return m; }

    static Sound Noise(string clip, AudioSource source = null) => new Sound { Sounds = new[] { AudioClip.Create(clip, 4410, 1, 44100, false) }, Source = source };

    static SemiLaser BeamSounds(SemiLaser laser)
    {
        laser.soundLaserStart = Noise("item laser cannon shoot start");
        laser.soundLaserStartGlobal = Noise("item laser cannon shoot start global");
        laser.soundLaserStop = Noise("item laser cannon shoot stop");
        laser.soundLaserStopGlobal = Noise("item laser cannon shoot stop global");
        return laser;
    }

    static GameObject Template(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return root;
    }

    static SemiLaser Laser(Transform parent, Vector3 position, Color color)
    {
        var node = Node(parent, "Semi Laser", position);
        var laser = node.gameObject.AddComponent<SemiLaser>();
        laser.enableLaser = Node(node, "Laser Enable").gameObject;
        foreach (var name in new[] { "Line", "Line Inside" })
            Node(laser.enableLaser.transform, name).gameObject.AddComponent<LineRenderer>().sharedMaterial = Mat("Laser " + name, color * 2f);
        Lamp(laser.enableLaser.transform, "Point Light", color);
        laser.laserSpotLight = Lamp(laser.enableLaser.transform, "Spot Light", color);
        laser.shootTransform = Node(node, "Shoot");
        Particles(laser.shootTransform, "Shoot Sparks", Spark());
        Lamp(laser.shootTransform, "Shoot Light", color);
        laser.graceTransform = Node(node, "Grace");
        Particles(laser.graceTransform, "Grace Sparks", Spark());
        laser.hitTransform = Node(node, "Hit", Vector3.forward * 8f);
        Part(laser.hitTransform, "Hit Mesh", Mat("Laser Hit", color));
        Lamp(laser.hitTransform, "Hit Light", color);
        laser.hitParticlesTransform = Node(laser.hitTransform, "Hit Particles");
        Particles(laser.hitParticlesTransform, "Hit Sparks", Spark());
        Particles(laser.hitParticlesTransform, "Hit Smoke", Smoke());
        laser.soundLaserLoop = Noise("item laser cannon shoot loop", node.gameObject.AddComponent<AudioSource>());
        return laser;
    }

    static (GameObject Root, Transform Enable, GameObject Controller, Transform Visuals) Enemy(string name, string enemyName)
    {
        var root = Template(name);
        var parent = root.AddComponent<EnemyParent>();
        parent.enemyName = enemyName;
        var enable = Node(root.transform, "Enable");
        enable.gameObject.SetActive(false);
        parent.EnableObject = enable.gameObject;
        var controller = Node(enable, "Controller").gameObject;
        controller.AddComponent<PhotonView>();
        controller.AddComponent<Enemy>();
        controller.AddComponent<EnemyHealth>();
        return (root, enable, controller, Node(enable, "Visuals"));
    }

    public static GameObject Beamer()
    {
        var (root, _, controller, visuals) = Enemy("Enemy - Beamer", "Beamer");
        var anim = visuals.gameObject.AddComponent<EnemyBeamerAnim>();
        visuals.gameObject.AddComponent<Animator>();
        anim.enemy = controller.GetComponent<Enemy>();
        var mesh = Node(visuals, "Mesh");
        anim.bodyRenderer = Part(mesh, "Body", Glow("Beamer Body", new Color(0.9f, 0.3f, 0.2f), "Beamer_BaseColor", "Beamer_Emission", "_EmissionTexture"), Vector3.up);
        anim.bodyRenderer.sharedMaterial.SetColor("_EmissionColor", Color.black);
        Part(mesh, "Head", Mat("Beamer Head", Color.grey), Vector3.up * 1.6f);
        var beamer = controller.AddComponent<EnemyBeamer>();
        beamer.anim = anim;
        beamer.laser = Laser(mesh, Vector3.up * 1.6f, new Color(1f, 0.2f, 0.1f));
        anim.controller = beamer;
        return root;
    }

    public static GameObject ThinMan()
    {
        var (root, _, controller, visuals) = Enemy("Enemy - Thin Man", "Thin Man");
        var thinMan = controller.AddComponent<EnemyThinMan>();
        var anim = visuals.gameObject.AddComponent<EnemyThinManAnim>();
        anim.controller = thinMan;
        Lamp(visuals, "Light - Face", Color.white, Vector3.up * 2.2f);
        var mesh = Node(visuals, "Mesh");
        anim.mesh = mesh.gameObject;
        var skin = Mat("Thin Man", Color.black);
        var body = Part(mesh, "Thin man body", skin, Vector3.up).transform;
        Part(body, "Thin man head", skin, Vector3.up);
        Part(body, "Thin man arm top", skin, new Vector3(0.25f, 0.8f, 0f));
        Part(body, "Thin man arm top (1)", skin, new Vector3(-0.25f, 0.8f, 0f));
        Part(body, "Thin man leg top", skin, new Vector3(0.1f, 0f, 0f));
        Part(body, "Thin man leg top (1)", skin, new Vector3(-0.1f, 0f, 0f));
        return root;
    }

    public static GameObject Rugrat()
    {
        var (root, enable, controller, visuals) = Enemy("Enemy - Valuable Thrower", "Rugrat");
        var thrower = controller.AddComponent<EnemyValuableThrower>();
        var follow = Node(enable, "Rigidbody");
        var body = follow.gameObject.AddComponent<Rigidbody>();
        body.useGravity = false;
        follow.gameObject.AddComponent<EnemyRigidbody>();
        var capsule = Node(follow, "Collider", Vector3.up * 0.5f).gameObject.AddComponent<CapsuleCollider>();
        capsule.height = 1f;
        capsule.radius = 0.3f;
        thrower.pickupTarget = Node(follow, "Pickup Target", new Vector3(0f, 0.9f, 0.35f));
        var anim = visuals.gameObject.AddComponent<EnemyValuableThrowerAnim>();
        visuals.gameObject.AddComponent<Animator>();
        anim.followTarget = follow;
        anim.controller = thrower;
        anim.enemy = controller.GetComponent<Enemy>();
        var mesh = Node(visuals, "Mesh");
        var skin = Mat("Rugrat", new Color(0.8f, 0.6f, 0.5f));
        foreach (var name in new[] { "Body", "Head", "Jaw", "Eye L", "Eye R", "Arm L", "Arm R", "Hand L", "Hand R", "Leg L", "Leg R", "Foot L", "Foot R" })
            Part(mesh, name, skin);
        anim.particleBits = Bits(root.transform, "Particle Bits", skin);
        anim.particleDirectionalBits = Bits(root.transform, "Particle Directional Bits", skin);
        var voice = visuals.gameObject.AddComponent<AudioSource>();
        anim.footstepSound = Noise("enemy valuable thrower footstep");
        anim.footstepSmallSound = Noise("enemy valuable thrower footstep small");
        anim.moveShortSound = Noise("enemy valuable thrower move short");
        anim.moveLongSound = Noise("enemy valuable thrower move long");
        anim.spawnSound = Noise("enemy valuable thrower spawn");
        anim.despawnSound = Noise("enemy valuable thrower despawn");
        anim.jumpSound = Noise("enemy valuable thrower jump");
        anim.landSound = Noise("enemy valuable thrower land");
        anim.noticeSound = Noise("enemy valuable thrower notice");
        anim.pickupIntroSound = Noise("enemy valuable thrower pickup intro");
        anim.pickupOutroTellSound = Noise("enemy valuable thrower pickup outro tell");
        anim.pickupOutroThrowSound = Noise("enemy valuable thrower pickup outro throw");
        anim.stunSound = Noise("enemy valuable thrower stun loop", voice);
        anim.stunStopSound = Noise("enemy valuable thrower stun stop");
        anim.hurtSound = Noise("enemy valuable thrower hurt");
        anim.deathSound = Noise("enemy valuable thrower death");
        return root;
    }

    static ParticleSystem Bits(Transform parent, string name, Material material)
    {
        var system = Particles(parent, name, material);
        var renderer = system.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Mesh;
        renderer.SetMeshes(new[] { new Mesh { name = "Bit 1" }, new Mesh { name = "Bit 2" }, new Mesh { name = "Bit 3" }, new Mesh { name = "Bit 4" } });
        return system;
    }

    public static GameObject WizardStaff()
    {
        var root = Template("Valuable Wizard Staff");
        root.AddComponent<Rigidbody>();
        root.AddComponent<PhotonView>();
        var staff = root.AddComponent<ValuableWizardStaff>();
        var mesh = Part(Node(root.transform, "Object"), "Mesh", Glow("Wizard Staff", new Color(0.4f, 0.2f, 1f), "Wizard Staff_BaseColor", "Wizard Staff_Emission")).transform;
        var jewel = Part(mesh, "GameObject", mesh.GetComponent<MeshRenderer>().sharedMaterial, Vector3.up * 1.4f).transform;
        Lamp(jewel, "Point Light", new Color(0.4f, 0.2f, 1f));
        Particles(Node(mesh, "Staff"), "Particle Swirl", Spark());
        staff.semiLaser = Laser(jewel, Vector3.zero, new Color(0.4f, 0.2f, 1f));
        return root;
    }

    public static GameObject PhotonBlaster()
    {
        var root = Template("Item Gun Laser");
        root.AddComponent<Rigidbody>();
        root.AddComponent<PhotonView>();
        root.AddComponent<ItemGun>();
        var attributes = root.AddComponent<ItemAttributes>();
        var iconTexture = Tex("Photon Blaster icon", new Color(1f, 0.75f, 0.1f));
        attributes.icon = Sprite.Create(iconTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, Vector4.zero);
        attributes.icon.name = "Photon Blaster";
        var gun = root.AddComponent<ItemGunLaser>();
        var paint = Glow("Laser Gun", new Color(1f, 0.75f, 0.1f), "laser gun_DefaultMaterial_BaseColor", "laser gun_DefaultMaterial_Emissive");
        Part(Node(root.transform, "Mesh"), "Laser gun", paint);
        gun.muzzleTransform = Node(root.transform, "Muzzle", Vector3.forward * 0.5f);
        gun.semiLaser = BeamSounds(Laser(gun.muzzleTransform, Vector3.zero, new Color(1f, 0.3f, 0.1f)));
        gun.muzzleFlashParticle = Particles(gun.muzzleTransform, "Muzzle Flash", Spark());
        gun.particleInitialCrack = Particles(gun.muzzleTransform, "Initial Crack", Inside());
        gun.particleBuildUp = Particles(gun.muzzleTransform, "Build Up", Inside());
        gun.particleOverHeat = Particles(root.transform, "Over Heat", Smoke());
        gun.soundBuildup = Noise("item laser cannon buildup loop", root.AddComponent<AudioSource>());
        return root;
    }

    public static GameObject CartLaser()
    {
        var root = Template("Item Cart Laser");
        root.AddComponent<Rigidbody>();
        root.AddComponent<PhotonView>();
        var cannon = root.AddComponent<ItemCartCannonMain>();
        var laser = root.AddComponent<ItemCartLaser>();
        var mesh = Node(root.transform, "Mesh");
        var main = Mat("Cart Laser Main", Color.white);
        main.SetColor("_EmissionColor", Color.black);
        cannon.mainMesh = Part(mesh, "Main", main);
        cannon.mainLight = Lamp(mesh, "Main Light", Color.black);
        var hatchPaint = Glow("Cart Laser Hatch", new Color(1f, 0.3f, 0.1f), "laser cannon_DefaultMaterial_BaseColor", "laser cannon_DefaultMaterial_Emissive");
        laser.hatch1Left = Part(mesh, "Hatch 1 Left", hatchPaint).transform;
        laser.hatch1Right = Part(mesh, "Hatch 1 Right", hatchPaint).transform;
        laser.hatch2Left = Part(mesh, "Hatch 2 Left", hatchPaint).transform;
        laser.hatch2Right = Part(mesh, "Hatch 2 Right", hatchPaint).transform;
        var meter = Node(mesh, "Buildup Meter");
        meter.gameObject.AddComponent<ItemCartLaserBuildupMeter>();
        var meterPaint = Mat("Cart Laser Meter", new Color(1f, 0.3f, 0.1f));
        meterPaint.SetTexture("_MainTex", Tex("Cart Laser Meter", Color.white));
        Part(meter, "Meter Mesh", meterPaint);
        Lamp(meter, "Meter Light", new Color(1f, 0.3f, 0.1f));
        laser.muzzleTransform = Node(root.transform, "Muzzle", Vector3.forward * 0.8f);
        laser.semiLaser = BeamSounds(Laser(laser.muzzleTransform, Vector3.zero, new Color(1f, 0.3f, 0.1f)));
        laser.shootParticlesTransform = Node(laser.muzzleTransform, "Shoot Particles");
        Particles(laser.shootParticlesTransform, "Shoot Sparks", Spark());
        Particles(laser.shootParticlesTransform, "Shoot Inside", Inside());
        Lamp(laser.shootParticlesTransform, "Shoot Light", new Color(1f, 0.3f, 0.1f));
        laser.hatchLeft = Particles(root.transform, "Hatch Left Smoke", Smoke(), Vector3.left * 0.3f);
        laser.hatchRight = Particles(root.transform, "Hatch Right Smoke", Smoke(), Vector3.right * 0.3f);
        return root;
    }
}
