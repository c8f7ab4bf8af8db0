// Stand-in for the game's map rig, local player and map tool: builders that set them up as the game would.
using Photon.Pun;
using TMPro;
using UnityEngine;

public static partial class GameWorld
{
    public static Map BuildMap()
    {
        if (Map.Instance) return Map.Instance;
        var rig = new GameObject("Map Rig").transform;
        var overLayer = new GameObject("Over Layer").transform;
        overLayer.SetParent(rig, false);
        overLayer.position = new Vector3(0f, -1000f, 0f);
        var active = new GameObject("Active");
        active.transform.SetParent(rig, false);
        var player = new GameObject("Player").transform;
        player.SetParent(active.transform, false);
        player.position = overLayer.position + Vector3.up * 5f;
        var cameraObject = new GameObject("Dirt Finder Map Camera");
        cameraObject.transform.SetParent(player, false);
        cameraObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        var camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 1.5f;
        camera.targetTexture = new RenderTexture(512, 512, 16) { name = "Dirt Finder Map Texture" };
        camera.aspect = 1f;
        var update = cameraObject.AddComponent<CameraUpdate>();
        update.cams.Add(camera);
        var quad = BoxMesh("Map Quad", new Vector3(1f, 0f, 1f));
        MapPart(player, "Overlay", quad, "Dirt Finder Map - Overlay");
        var scanlines = new GameObject("Scanlines").transform;
        scanlines.SetParent(player, false);
        MapPart(scanlines, "Graphic 1", quad, "Dirt Finder Map - Scanlines");
        MapPart(scanlines, "Graphic 2", quad, "Dirt Finder Map - Scanlines");
        MapPart(player, "Fog", quad, "Dirt Finder Map - Fog");
        MapPart(player, "Background", quad, "Dirt Finder Map - Background");
        var graphic = new GameObject("Player Graphic");
        graphic.transform.SetParent(player, false);
        var arrow = Sprite.Create(new Texture2D(16, 16) { name = "Map Player" }, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
        arrow.name = "Map Player";
        graphic.AddComponent<SpriteRenderer>().sprite = arrow;
        var mapObject = new GameObject("Map");
        mapObject.transform.SetParent(rig, false);
        var map = mapObject.AddComponent<Map>();
        map.ActiveParent = active;
        map.OverLayerParent = overLayer;
        map.PlayerGraphicTransform = graphic.transform;
        map.QuadMesh = quad;
        map.FloorMaterial = NamedMaterial("Dirt Finder Map - Floor", "Standard");
        map.WallMaterial = NamedMaterial("Dirt Finder Map - Wall", "Standard");
        map.RoomVolumeMaterial = NamedMaterial("Dirt Finder Map - Room Volume", "Standard");
        map.RoomVolumeOutlineMaterial = NamedMaterial("Dirt Finder Map - Room Volume Outline", "Standard");
        map.ValuableSprite = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
        map.ValuableSprite.name = "Map Valuable";
        player.gameObject.AddComponent<DirtFinderMapPlayer>();
        return map;
    }

    public static void MapRoom(Transform room, Vector3 size)
    {
        var map = BuildMap();
        map.AddFloor(room, size);
        map.AddWall(room, size);
        map.AddRoomVolume(room, size);
    }

    private static void MapPart(Transform parent, string name, Mesh mesh, string material) =>
        VPart(parent, name, mesh, NamedMaterial(material, "Standard"));

    public static PlayerAvatar SpawnLocalPlayer(Vector3 position)
    {
        if (!GameDirector.instance) new GameObject("Game Director").AddComponent<GameDirector>();
        var avatar = PlayerAvatar.instance;
        if (!avatar)
        {
            var root = new GameObject("Player");
            root.transform.position = position;
            root.AddComponent<PhotonView>();
            root.AddComponent<PlayerHealth>();
            root.AddComponent<PlayerController>();
            avatar = root.AddComponent<PlayerAvatar>();
        }
        var skin = NamedMaterial("Player Avatar Body", "Standard");
        if (!avatar.playerAvatarVisuals)
        {
            var visuals = new GameObject("Visuals");
            visuals.transform.SetParent(avatar.transform, false);
            foreach (var (name, type, x) in new[] { ("player_arm_R", SemiFunc.CosmeticType.ARM_RIGHT, 0.3f), ("player_arm_L", SemiFunc.CosmeticType.ARM_LEFT, -0.3f) })
            {
                var arm = VPart(visuals.transform, name, BoxMesh(name, new Vector3(0.4f, 0.1f, 0.1f)), skin);
                arm.transform.localPosition = new Vector3(x, 1.2f, 0f);
                arm.AddComponent<PlayerMaterial>().cosmeticType = type;
            }
            avatar.playerAvatarVisuals = visuals.AddComponent<PlayerAvatarVisuals>();
        }
        if (!avatar.localCamera)
        {
            avatar.localCamera = avatar.GetComponentInChildren<Camera>(true);
            if (!avatar.localCamera)
            {
                var cameraObject = new GameObject("Local Camera");
                cameraObject.transform.SetParent(avatar.transform, false);
                cameraObject.transform.localPosition = new Vector3(0f, 1.6f, 0f);
                cameraObject.tag = "MainCamera";
                avatar.localCamera = cameraObject.AddComponent<Camera>();
            }
        }
        if (!avatar.flashlightController)
        {
            var flashlight = new GameObject("Flashlight");
            flashlight.transform.SetParent(avatar.localCamera.transform, false);
            var light = flashlight.AddComponent<FlashlightController>();
            var mesh = BoxMesh("Flashlight", new Vector3(0.05f, 0.05f, 0.2f));
            light.mesh = VPart(flashlight.transform, "Mesh", mesh, skin).GetComponent<MeshRenderer>();
            light.meshShadows = VPart(flashlight.transform, "Mesh Shadows", mesh, skin).GetComponent<MeshRenderer>();
            light.spotlight = flashlight.AddComponent<Light>();
            light.PlayerAvatar = avatar;
            avatar.flashlightController = light;
        }
        if (!avatar.physGrabber)
        {
            avatar.physGrabber = new GameObject("Grabber").AddComponent<PhysGrabber>();
            avatar.physGrabber.transform.SetParent(avatar.transform, false);
            avatar.physGrabber.playerAvatar = avatar;
        }
        if (!GameDirector.instance.MainCamera) GameDirector.instance.MainCamera = avatar.localCamera;
        return avatar;
    }

    public static MapToolController GiveMapTool(PlayerAvatar player)
    {
        var map = BuildMap();
        var toolObject = new GameObject("Map Tool");
        toolObject.transform.SetParent(player.transform, false);
        toolObject.transform.localPosition = new Vector3(0.2f, 1.2f, 0.4f);
        var visuals = new GameObject("Visuals").transform;
        visuals.SetParent(toolObject.transform, false);
        var body = NamedMaterial("Map Tool Body", "Standard");
        var mainUnit = VPart(visuals, "main unit", BoxMesh("main unit", new Vector3(0.16f, 0.03f, 0.12f)), body).GetComponent<MeshRenderer>();
        var display = VPart(mainUnit.transform, "display", BoxMesh("display", new Vector3(0.12f, 0.01f, 0.09f)), body).GetComponent<MeshRenderer>();
        display.transform.localPosition = new Vector3(0f, 0.03f, 0f);
        var stick = VPart(visuals, "stick", BoxMesh("stick", new Vector3(0.02f, 0.1f, 0.02f)), body).GetComponent<MeshRenderer>();
        var led = VPart(visuals, "led", BoxMesh("led", new Vector3(0.01f, 0.01f, 0.01f)), new Material(Shader.Find("Standard")) { name = "Map Tool LED" }).GetComponent<MeshRenderer>();
        led.sharedMaterial.SetColor("_EmissionColor", Color.black);
        var spring = new GameObject("Display Spring").transform;
        spring.SetParent(visuals, false);
        var springLight = new GameObject("Light");
        springLight.transform.SetParent(spring, false);
        springLight.AddComponent<Light>().color = new Color(0.3f, 1f, 0.5f);
        var counter = new GameObject("Counter");
        counter.transform.SetParent(visuals, false);
        var number = new GameObject("Number");
        number.transform.SetParent(counter.transform, false);
        counter.AddComponent<DirtFinderCounter>().NumberText = number.AddComponent<TextMeshPro>();
        var shadows = new GameObject("Local Shadows").transform;
        shadows.SetParent(toolObject.transform, false);
        VPart(shadows, "main unit_1x1", BoxMesh("main unit", new Vector3(0.16f, 0.03f, 0.12f)), body).GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        var screen = new Material(Shader.Find("Standard")) { name = "Dirt Finder Map Display" };
        // This path depends on the names "Player" and "Dirt Finder Map Camera" given in BuildMap.
        // Renaming either makes Find return null here.
        var feed = map.ActiveParent.transform.Find("Player/Dirt Finder Map Camera").GetComponent<Camera>().targetTexture;
        screen.mainTexture = feed;
        screen.SetTexture("_EmissionMap", feed);
        screen.SetColor("_Color", Color.white);
        screen.SetColor("_EmissionColor", Color.white);
        toolObject.AddComponent<PhotonView>();
        var tool = toolObject.AddComponent<MapToolController>();
        tool.PlayerAvatar = player;
        tool.VisualTransform = visuals;
        tool.DisplayMesh = display;
        tool.DisplayMaterial = screen;
        tool.MainUnitMesh = mainUnit;
        tool.StickMesh = stick;
        tool.ledMesh = led;
        tool.LocalShadowsParent = shadows;
        tool.displaySpringTransform = spring;
        player.mapToolController = tool;
        return tool;
    }
}
