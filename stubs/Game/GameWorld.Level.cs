// Stand-in builders for the game's run and level flow: managers, player, levels with start rooms, items, valuables and enemy setups.
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

public static partial class GameWorld
{
    static GameObject prefabRoot;
    static TMP_FontAsset defaultFont;

    public static Transform PrefabRoot
    {
        get
        {
            // Children under this inactive root are inactive in the hierarchy, so their Awake and
            // OnEnable do not run until Instantiate copies them out. Unlike a Unity prefab asset,
            // this root is an ordinary scene object.
            if (!prefabRoot) { prefabRoot = new GameObject("Prefabs"); prefabRoot.SetActive(false); }
            return prefabRoot.transform;
        }
    }

    public static GameObject AsPrefab(GameObject go) { go.transform.SetParent(PrefabRoot, false); return go; }

    static T Singleton<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    public static PrefabRef CatalogRef(GameObject template, string folder)
    {
        GameObject prefab = template;
        // An inactive template is cloned under the prefab root and the clone set active, so copies
        // made from it start active while the clone itself still does not run.
        if (!template.activeSelf)
        {
            prefab = AsPrefab(Object.Instantiate(template));
            prefab.name = template.name;
            prefab.SetActive(true);
        }
        // ResourcePath is only assembled as a string, and nothing loads from Resources. The object
        // is handed over directly in prefab.
        return new PrefabRef { PrefabName = prefab.name, ResourcePath = folder + prefab.name, prefab = prefab };
    }

    static GameObject Child(Transform parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static GameObject Cube(Transform parent, string name, Vector3 localPosition, Vector3 size)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        go.transform.localScale = size;
        return go;
    }

    public static void StartGame()
    {
        Singleton<GameManager>("Game Manager");
        Singleton<AssetManager>("Asset Manager");
        Singleton<GameDirector>("Game Director");
        Singleton<StatsManager>("Stats Manager");
        Singleton<EnemyDirector>("Enemy Director");
        Singleton<RoundDirector>("Round Director");
        Singleton<ItemManager>("Item Manager");
        Singleton<CursorManager>("Cursor Manager");
        defaultFont = new TMP_FontAsset { name = "LiberationSans SDF" };
        ScriptableObject.CreateInstance<ReverbPreset>().name = "Reverb Preset - Default";
        GameObject music = new GameObject("Constant Music");
        music.AddComponent<AudioSource>();
        music.AddComponent<ConstantMusic>();
        RunManager run = Singleton<RunManager>("Run Manager");
        run.levelMainMenu = MakeLevel("Level - Main Menu", BuildStartRoom("Start Room - Main Menu", 0));
        run.levelRecording = MakeLevel("Level - Recording", BuildStartRoom("Start Room - Recording", 3));
        run.levelShop = MakeLevel("Level - Shop", BuildStartRoom("Start Room - Shop", 0));
        run.levelLobby = MakeLevel("Level - Lobby", BuildStartRoom("Start Room - Lobby", 0));
        run.levelArena = MakeLevel("Level - Arena", BuildStartRoom("Start Room - Arena", 0));
        EnsureValuableLevel();
        Level wizard = MakeLevel("Level - Wizard", BuildStartRoom("Start Room - Wizard", 2));
        LevelValuables wizardPack = Valuables("Valuables - Wizard", "Valuable Gem Box", "Valuable Diamond");
        PrefabRef staff = CatalogRef(EnemyPrefab("Valuable Wizard Staff"), "Valuables/");
        staff.prefab.AddComponent<PhysGrabObject>();
        staff.prefab.AddComponent<ValuableObject>();
        wizardPack.tall.Add(staff);
        wizard.ValuablePresets.Add(wizardPack);
        run.levels.Add(wizard);
        foreach (Level level in run.levels)
            if (level.StartRooms.Count == 0) level.StartRooms.Add(RoomRef(BuildStartRoom("Start Room - " + level.name.Replace("Level - ", ""), 2)));
        foreach (Item item in BuildItems()) StatsManager.instance.itemDictionary[item.name] = item;
        BuildEnemySetups();
        BuildPlayer();
        BuildHud();
        run.ChangeLevel(false, false, RunManager.ChangeLevelType.MainMenu);
    }

    static Level MakeLevel(string name, GameObject startRoom)
    {
        Level level = ScriptableObject.CreateInstance<Level>();
        level.name = name;
        level.StartRooms.Add(RoomRef(startRoom));
        return level;
    }

    static PrefabRef RoomRef(GameObject startRoom) => new PrefabRef { PrefabName = startRoom.name, ResourcePath = "Level/" + startRoom.name, prefab = startRoom };

    static LevelValuables Valuables(string name, params string[] prefabNames)
    {
        LevelValuables pack = ScriptableObject.CreateInstance<LevelValuables>();
        pack.name = name;
        foreach (string prefabName in prefabNames)
            pack.medium.Add(new PrefabRef { PrefabName = prefabName, ResourcePath = "Valuables/" + prefabName, prefab = ValuablePrefab(prefabName) });
        return pack;
    }

    public static GameObject BuildStartRoom(string name, int extractionPoints)
    {
        GameObject room = AsPrefab(new GameObject(name));
        room.AddComponent<StartRoom>();
        Module module = room.AddComponent<Module>();
        Transform t = room.transform;
        Cube(Child(t, "Floors", Vector3.zero).transform, "Floor", new Vector3(0, -.5f, 0), new Vector3(20, 1, 20));
        GameObject walls = Child(t, "Walls", Vector3.zero);
        for (int side = -1; side <= 1; side += 2)
        {
            Cube(walls.transform, "Wall", new Vector3(side * 10, 3, 0), new Vector3(.5f, 6, 20));
            Cube(walls.transform, "Wall", new Vector3(0, 3, side * 10), new Vector3(20, 6, .5f));
        }
        Cube(Child(t, "Ceiling", Vector3.zero).transform, "Ceiling", new Vector3(0, 6, 0), new Vector3(20, .5f, 20));
        Child(Child(t, "Lights", Vector3.zero).transform, "Light", new Vector3(0, 5, 0)).AddComponent<Light>();
        Child(t, "Hiding Scene", Vector3.zero);
        Child(t, "Valuables", Vector3.zero);
        Child(t, "Upgrades", Vector3.zero);
        GameObject volumeObject = Child(t, "Room volume", new Vector3(0, 3, 0));
        volumeObject.layer = LayerMask.NameToLayer("RoomVolume");
        BoxCollider volumeCollider = volumeObject.AddComponent<BoxCollider>();
        volumeCollider.size = new Vector3(20, 6, 20);
        volumeCollider.isTrigger = true;
        RoomVolume volume = volumeObject.AddComponent<RoomVolume>();
        volume.Module = module;
        GameObject point = Child(t, "Level Point", new Vector3(0, .1f, 4));
        point.layer = LayerMask.NameToLayer("Other");
        point.AddComponent<LevelPoint>().Room = volume;
        GameObject truck = Child(t, "Truck", new Vector3(0, 0, -6));
        foreach (string part in new[] { "Truck Run", "Truck Walls", "Truck Door" })
        {
            GameObject piece = Cube(truck.transform, part, new Vector3(0, part == "Truck Run" ? .25f : 1.5f, 0), part == "Truck Run" ? new Vector3(3, .5f, 5) : new Vector3(3, 3, .2f));
            Rigidbody body = piece.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false;
        }
        GameObject screen = Child(truck.transform.Find("Truck Run"), "Truck Screen", new Vector3(0, 2, 2));
        screen.AddComponent<TruckScreenText>().textMesh = screen.AddComponent<TextMeshProUGUI>();
        for (int i = 0; i < extractionPoints; i++) BuildExtractionPoint(t, new Vector3(-5 + 5 * i, 0, 4 + 2 * i));
        return room;
    }

    static void BuildExtractionPoint(Transform parent, Vector3 position)
    {
        GameObject go = Child(parent, "Extraction Point", position);
        GameObject screen = Child(go.transform, "Haul Goal Screen", new Vector3(0, 2, 0));
        GameObject bar = Child(go.transform, "Haul Bar", new Vector3(0, 1.5f, 0));
        Cube(bar.transform, "Cube (14)", Vector3.zero, new Vector3(1, .1f, .1f)).GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Haul Bar Fill", color = new Color(1f, .55f, 0f, .8f) };
        ExtractionPoint point = go.AddComponent<ExtractionPoint>();
        point.haulGoalScreen = screen.AddComponent<TextMeshPro>();
        point.haulBar = bar.transform;
    }

    public static void BuildLevelGenerator()
    {
        GameObject go = new GameObject("Level Generator");
        GameObject level = Child(go.transform, "Level", Vector3.zero);
        GameObject enemies = Child(go.transform, "Enemies", Vector3.zero);
        GameObject music = Child(go.transform, "Level Music", Vector3.zero);
        music.AddComponent<AudioSource>();
        music.AddComponent<LevelMusic>();
        LevelGenerator generator = go.AddComponent<LevelGenerator>();
        generator.LevelParent = level;
        generator.EnemyParent = enemies;
    }

    public static void MainMenuReady()
    {
        Child(LevelGenerator.Instance.LevelParent.transform, "Main Menu Open", Vector3.zero).AddComponent<MainMenuOpen>();
        if (GameDirector.instance) GameDirector.instance.currentState = GameDirector.gameState.Main;
        if (!MenuPageMain.instance) ShowMainMenu();
    }

    static IEnumerable<Item> BuildItems()
    {
        GameObject walkie = ItemPrefab("Item Walkie Talkie");
        walkie.AddComponent<ItemWalkieTalkie>();
        walkie.AddComponent<ItemBattery>();
        GameObject box = ItemPrefab("Item Walkie Box");
        box.AddComponent<ItemWalkieBox>().walkieTalkiePrefab = walkie;
        GameObject drone = ItemPrefab("Item Drone Battery");
        drone.AddComponent<ItemBattery>();
        GameObject hammer = ValuablePrefab("Item Melee Sledge Hammer");
        hammer.AddComponent<ItemAttributes>();
        GameObject blaster = CatalogRef(EnemyPrefab("Item Gun Laser"), "Items/").prefab;
        blaster.AddComponent<PhysGrabObject>();
        blaster.AddComponent<ItemBattery>();
        GameObject cart = CatalogRef(EnemyPrefab("Item Cart Laser"), "Items/").prefab;
        cart.AddComponent<PhysGrabObject>();
        cart.AddComponent<ItemBattery>();
        cart.AddComponent<ItemAttributes>();
        yield return MakeItem("Walkie Talkie", box);
        yield return MakeItem("Battery Drone", drone);
        yield return MakeItem("Sledge Hammer", hammer);
        yield return MakeItem("Photon Blaster", blaster);
        yield return MakeItem("C.A.R.T. Laser", cart);
    }

    static GameObject ItemPrefab(string name)
    {
        GameObject go = AsPrefab(new GameObject(name));
        go.AddComponent<Rigidbody>();
        go.AddComponent<PhysGrabObject>();
        go.AddComponent<ItemAttributes>();
        return go;
    }

    public static Item MakeItem(string itemName, GameObject prefab)
    {
        Item item = ScriptableObject.CreateInstance<Item>();
        item.name = prefab.name;
        item.itemName = itemName;
        item.prefab = new PrefabRef { PrefabName = prefab.name, ResourcePath = "Items/" + prefab.name, prefab = prefab };
        ItemAttributes attributes = prefab.GetComponent<ItemAttributes>();
        if (attributes) attributes.item = item;
        return item;
    }

    static void BuildEnemySetups()
    {
        EnemyDirector director = EnemyDirector.instance;
        director.enemiesDifficulty1.Add(MakeEnemySetup("Enemy - Gnome"));
        director.enemiesDifficulty1.Add(MakeEnemySetup("Enemy - Animal"));
        director.enemiesDifficulty1.Add(MakeEnemySetup("Enemy - Head"));
        director.enemiesDifficulty2.Add(MakeEnemySetup("Enemy - Valuable Thrower"));
        director.enemiesDifficulty2.Add(MakeEnemySetup("Enemy - Beamer"));
        director.enemiesDifficulty3.Add(MakeEnemySetup("Enemy - Thin Man"));
    }

    public static EnemySetup MakeEnemySetup(string name)
    {
        EnemySetup setup = ScriptableObject.CreateInstance<EnemySetup>();
        setup.name = name;
        GameObject prefab = EnemyPrefab(name) ?? SmallEnemy(name);
        if (prefab) setup.spawnObjects.Add(prefab);
        return setup;
    }

    static GameObject SmallEnemy(string name)
    {
        if (name != "Enemy - Gnome" && name != "Enemy - Animal" && name != "Enemy - Head") return null;
        GameObject root = new GameObject(name);
        root.SetActive(false);
        EnemyParent parent = root.AddComponent<EnemyParent>();
        parent.enemyName = name.Replace("Enemy - ", "");
        GameObject enable = Child(root.transform, "Enable", Vector3.zero);
        enable.SetActive(false);
        parent.EnableObject = enable;
        GameObject controller = Child(enable.transform, "Controller", Vector3.zero);
        controller.AddComponent<PhotonView>();
        controller.AddComponent<Enemy>();
        controller.AddComponent<EnemyHealth>();
        GameObject visuals = Child(enable.transform, "Visuals", Vector3.zero);
        GameObject regular = Child(visuals.transform, "Regular", Vector3.zero), halloween = Child(visuals.transform, "Halloween", Vector3.zero);
        if (name == "Enemy - Gnome") root.AddComponent<EnemyGnome>();
        else if (name == "Enemy - Animal") { GameEventObjectSwap swap = visuals.AddComponent<GameEventObjectSwap>(); swap.regularObject = regular; swap.eventObject = halloween; }
        else visuals.AddComponent<EnemyHeadHalloween>().decoration = halloween;
        return root;
    }

    static void BuildPlayer()
    {
        PlayerAvatar avatar = SpawnLocalPlayer(Vector3.up);
        avatar.photonView.ViewID = 1;
        avatar.localCamera.gameObject.AddComponent<CameraAim>();
        GiveMapTool(avatar);
    }

    static void BuildHud()
    {
        GameObject hud = new GameObject("HUD");
        GameObject stats = Child(hud.transform, "Stats", Vector3.zero);
        stats.AddComponent<TextMeshProUGUI>();
        Child(stats.transform, "Upgrades Header", Vector3.zero).AddComponent<TextMeshProUGUI>();
        stats.AddComponent<StatsUI>();
    }
}
