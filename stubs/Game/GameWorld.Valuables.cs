// Stand-in for the game's valuable and item prefabs: builders that spawn them as the game would.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameWorld
{
    private static readonly Dictionary<string, GameObject> valuablePrefabs = new Dictionary<string, GameObject>();
    private static readonly Dictionary<string, PhysAudio> physAudioPresets = new Dictionary<string, PhysAudio>();
    private static readonly Dictionary<string, Material> namedMaterials = new Dictionary<string, Material>();

    private static readonly (string Name, string Size, string Mesh, Vector3 Extent, string Audio)[] ValuableKinds =
    {
        ("Valuable Arctic Sample Cooler Wide", "wide", "Arctic Valuable Big Crate", new Vector3(1.2f, 0.6f, 0.6f), "PhysAudio - Plastic Big"),
        ("Valuable Arctic Sample Cooler", "medium", "Valuable Arctic Sample Cooler", new Vector3(0.6f, 0.5f, 0.4f), "PhysAudio - Plastic Medium"),
        ("Valuable Arctic Laptop", "small", "Valuable Arctic Laptop", new Vector3(0.4f, 0.05f, 0.3f), "PhysAudio - Metal Small"),
        ("Valuable Arctic Computer", "medium", "Valuable Computer", new Vector3(0.25f, 0.5f, 0.5f), "PhysAudio - Metal Medium"),
        ("Valuable Arctic Phone", "tiny", "Valuable Arctic Phone", new Vector3(0.07f, 0.01f, 0.14f), "PhysAudio - Plastic Tiny"),
        ("Valuable Arctic Snow Bike", "big", "Valuable Arctic Snow Bike", new Vector3(1.5f, 1f, 0.6f), "PhysAudio - Metal Hollow Big"),
        ("Valuable Manor Painting", "tall", "Valuable Manor Painting", new Vector3(1f, 0.8f, 0.05f), "PhysAudio - Wood Medium"),
        ("Valuable Manor Clown", "medium", "Body", new Vector3(0.4f, 0.8f, 0.4f), "PhysAudio - Ceramic Medium"),
        ("Valuable Wizard Cauldron Box", "medium", "Valuable Wizard Cauldron Box", new Vector3(0.5f, 0.5f, 0.5f), "PhysAudio - Wood Medium"),
    };

    public static GameObject SpawnValuable(string prefabName, Vector3 position)
    {
        EnsureValuableLevel();
        return VSpawn(ValuablePrefab(prefabName), position);
    }

    public static GameObject SpawnClownTrap(Vector3 position) => SpawnValuable("Valuable Manor Clown", position);

    public static GameObject SpawnCauldronBox(Vector3 position) => SpawnValuable("Valuable Wizard Cauldron Box", position);

    public static GameObject SpawnSledgeHammer(Vector3 position) => VSpawn(SledgeHammerPrefab(), position);

    public static GameObject SledgeHammerPrefab()
    {
        if (valuablePrefabs.TryGetValue("Item Melee Sledge Hammer", out var prefab) && prefab) return prefab;
        prefab = AsPrefab(new GameObject("Item Melee Sledge Hammer"));
        var finish = NamedMaterial("Sledgehammer", "Fresnel Opaque");
        VPart(prefab.transform, "Mesh Healthy", BoxMesh("sledgehammer_healthy", new Vector3(0.2f, 1f, 0.1f)), finish);
        VPart(prefab.transform, "Mesh Broken", BoxMesh("sledgehammer_broken", new Vector3(0.2f, 1f, 0.1f)), finish).SetActive(false);
        VCollider(prefab.transform, "Collider", new Vector3(0.2f, 1f, 0.1f));
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<Photon.Pun.PhotonView>();
        prefab.AddComponent<PhysGrabObject>();
        prefab.AddComponent<PhysGrabObjectImpactDetector>();
        prefab.AddComponent<ItemMelee>();
        return valuablePrefabs["Item Melee Sledge Hammer"] = prefab;
    }

    public static GameObject ValuablePrefab(string prefabName)
    {
        if (prefabName == "Item Melee Sledge Hammer") return SledgeHammerPrefab();
        if (valuablePrefabs.TryGetValue(prefabName, out var prefab) && prefab) return prefab;
        var kind = System.Array.Find(ValuableKinds, k => k.Name == prefabName);
        if (kind.Name == null) kind = (prefabName, "medium", prefabName, new Vector3(0.5f, 0.5f, 0.5f), "PhysAudio - Generic Medium");
        prefab = AsPrefab(new GameObject(prefabName));
        var obj = new GameObject("Object").transform;
        obj.SetParent(prefab.transform, false);
        VCollider(obj, "Valuable Collider", kind.Extent);
        if (prefabName == "Valuable Manor Clown") BuildClownParts(prefab, obj);
        else if (prefabName == "Valuable Wizard Cauldron Box") BuildCauldronBox(prefab, obj, kind.Extent);
        else
        {
            var mesh = VPart(obj, "Mesh", BoxMesh(kind.Mesh, kind.Extent), NamedMaterial(kind.Mesh + " Material", "Standard"));
            if (prefabName == "Valuable Manor Painting")
            {
                var canvas = NamedMaterial("Painting_V_Furman", "Standard");
                canvas.SetTexture("_MainTex", VTexture("Painting_V_Furman"));
                VPart(mesh.transform, "painting", BoxMesh("painting", new Vector3(0.8f, 0.6f, 0.01f)), canvas);
            }
        }
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<Photon.Pun.PhotonView>();
        prefab.AddComponent<PhysGrabObject>();
        prefab.AddComponent<PhysGrabObjectImpactDetector>();
        prefab.AddComponent<ValuableObject>().audioPreset = PhysAudioPreset(kind.Audio);
        if (prefabName == "Valuable Manor Clown") AddClownTrap(prefab, obj);
        if (prefabName == "Valuable Arctic Phone") prefab.AddComponent<ValuablePhone>();
        if (prefabName == "Valuable Wizard Cauldron Box") prefab.AddComponent<ValuableCauldronBox>().box = obj.Find("Mesh (Box)").gameObject;
        valuablePrefabs[prefabName] = prefab;
        return prefab;
    }

    private static void BuildClownParts(GameObject prefab, Transform obj)
    {
        var mesh = new GameObject("Mesh").transform;
        mesh.SetParent(obj, false);
        var skin = NamedMaterial("Clown Material", "Standard");
        VPart(mesh, "Body", BoxMesh("Body", new Vector3(0.4f, 0.5f, 0.3f)), skin);
        VPart(mesh, "Head", BoxMesh("Head", new Vector3(0.3f, 0.3f, 0.3f)), skin).transform.localPosition = new Vector3(0f, 0.55f, 0f);
        VPart(mesh, "Arms", BoxMesh("Arms", new Vector3(0.6f, 0.1f, 0.1f)), skin).transform.localPosition = new Vector3(0f, 0.4f, 0f);
        VPart(mesh, "Nose", BoxMesh("Nose", new Vector3(0.05f, 0.05f, 0.05f)), NamedMaterial("Clown Nose", "Standard")).transform.localPosition = new Vector3(0f, 0.55f, -0.17f);
    }

    private static void AddClownTrap(GameObject prefab, Transform obj)
    {
        var trap = prefab.AddComponent<ClownTrap>();
        trap.Body = obj.Find("Mesh/Body").gameObject;
        trap.Head = obj.Find("Mesh/Head").gameObject;
        trap.Arms = obj.Find("Mesh/Arms").gameObject;
        trap.Nose = obj.Find("Mesh/Nose").gameObject;
    }

    private static void BuildCauldronBox(GameObject prefab, Transform obj, Vector3 extent)
    {
        var box = VPart(obj, "Mesh (Box)", BoxMesh("Valuable Wizard Cauldron Box", extent), NamedMaterial("Wizard Cauldron Box", "Standard"));
        VCollider(box.transform, "Semi Box Collider", extent);
    }

    private static GameObject VSpawn(GameObject prefab, Vector3 position) => Object.Instantiate(prefab, position, Quaternion.identity);

    private static GameObject VPart(Transform parent, string name, Mesh mesh, Material material)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent, false);
        part.AddComponent<MeshFilter>().sharedMesh = mesh;
        part.AddComponent<MeshRenderer>().sharedMaterial = material;
        return part;
    }

    private static BoxCollider VCollider(Transform parent, string name, Vector3 size)
    {
        var holder = new GameObject(name);
        holder.transform.SetParent(parent, false);
        int layer = LayerMask.NameToLayer("PhysGrabObject");
        if (layer >= 0) holder.layer = layer;
        var box = holder.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, size.y / 2f, 0f);
        return box;
    }

    public static PhysAudio PhysAudioPreset(string name)
    {
        if (physAudioPresets.TryGetValue(name, out var preset) && preset) return preset;
        preset = ScriptableObject.CreateInstance<PhysAudio>();
        preset.name = name;
        return physAudioPresets[name] = preset;
    }

    public static Material NamedMaterial(string name, string shader)
    {
        if (namedMaterials.TryGetValue(name, out var material) && material) return material;
        material = new Material(Shader.Find(shader)) { name = name };
        material.SetColor("_Color", Color.white);
        material.SetColor("_EmissionColor", Color.black);
        return namedMaterials[name] = material;
    }

    private static Texture2D VTexture(string name) => new Texture2D(4, 4) { name = name };

    public static Mesh BoxMesh(string name, Vector3 size)
    {
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++) v[i] = new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1) & 1) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
        var mesh = new Mesh { name = name, vertices = v, triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 } };
        mesh.RecalculateBounds();
        return mesh;
    }

    public static void EnsureValuableLevel()
    {
        if (!RunManager.instance) new GameObject("Run Manager").AddComponent<RunManager>();
        var run = RunManager.instance;
        foreach (var level in run.levels)
            if (level && level.ValuablePresets.Exists(p => p && p.big != null && p.big.Exists(r => r != null && r.PrefabName == "Valuable Arctic Snow Bike"))) return;
        var presets = ScriptableObject.CreateInstance<LevelValuables>();
        presets.name = "Valuables - Arctic";
        foreach (var kind in ValuableKinds)
        {
            var list = kind.Size switch { "tiny" => presets.tiny, "small" => presets.small, "big" => presets.big, "wide" => presets.wide, "tall" => presets.tall, _ => presets.medium };
            list.Add(new PrefabRef { PrefabName = kind.Name, ResourcePath = "Valuables/" + kind.Name, prefab = ValuablePrefab(kind.Name) });
        }
        var arctic = ScriptableObject.CreateInstance<Level>();
        arctic.name = "Level - Arctic";
        arctic.ValuablePresets.Add(presets);
        run.levels.Add(arctic);
    }
}
