// Stand-in for the game's Map: the minimap rig, its layers and the objects drawn on it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Map : MonoBehaviour
{
    public static Map Instance;
    public GameObject ActiveParent;
    public Transform OverLayerParent;
    public Transform PlayerGraphicTransform;
    public bool Active;
    public float Scale = 0.1f;
    public float LayerHeight = 4f;
    public int PlayerLayer;
    public List<MapLayer> Layers = new List<MapLayer>();
    public Mesh QuadMesh;
    public Material FloorMaterial;
    public Material WallMaterial;
    public Material RoomVolumeMaterial;
    public Material RoomVolumeOutlineMaterial;
    public Sprite ValuableSprite;

    private void Awake() => Instance = this;

    private void Start() => ActiveSet(Active);

    private void Update()
    {
        if (PlayerController.instance) PlayerLayer = LayerOf(PlayerController.instance.transform.position.y);
    }

    public void ActiveSet(bool active)
    {
        Active = active;
        if (ActiveParent) ActiveParent.SetActive(active);
    }

    public int LayerOf(float height) => Mathf.Max(0, Mathf.FloorToInt(height / LayerHeight));

    public MapLayer GetLayerParent(float height)
    {
        int layer = LayerOf(height);
        foreach (var existing in Layers) if (existing && existing.layer == layer) return existing;
        var created = new GameObject("Layer " + layer).AddComponent<MapLayer>();
        created.layer = layer;
        created.transform.SetParent(OverLayerParent, false);
        Layers.Add(created);
        return created;
    }

    public void CustomPositionSet(Transform target, Transform source)
    {
        target.position = OverLayerParent.position + source.position * Scale;
        target.rotation = source.rotation;
    }

    private GameObject AddPiece(string name, Transform source, Vector3 size, Material material)
    {
        var piece = new GameObject(name);
        piece.transform.SetParent(GetLayerParent(source.position.y).transform, false);
        piece.AddComponent<MeshFilter>().sharedMesh = QuadMesh;
        piece.AddComponent<MeshRenderer>().sharedMaterial = material;
        CustomPositionSet(piece.transform, source);
        piece.transform.localScale = size * Scale;
        return piece;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AddFloor(Transform source, Vector3 size) => AddPiece("Floor", source, size, FloorMaterial);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AddWall(Transform source, Vector3 size) => AddPiece("Wall", source, size, WallMaterial);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AddRoomVolume(Transform source, Vector3 size)
    {
        var volume = AddPiece("Room Volume", source, size, RoomVolumeMaterial);
        var outline = new GameObject("Outline");
        outline.transform.SetParent(volume.transform, false);
        outline.AddComponent<MeshFilter>().sharedMesh = QuadMesh;
        outline.AddComponent<MeshRenderer>().sharedMaterial = RoomVolumeOutlineMaterial;
        return volume;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MapValuable AddValuable(ValuableObject valuable)
    {
        var marker = new GameObject("Map Valuable").AddComponent<MapValuable>();
        marker.transform.SetParent(OverLayerParent, false);
        marker.gameObject.AddComponent<SpriteRenderer>().sprite = ValuableSprite;
        marker.target = valuable;
        CustomPositionSet(marker.transform, valuable.transform);
        return marker;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MapCustomEntity AddCustom(Transform parent, Sprite sprite, Color color)
    {
        var marker = new GameObject("Map Custom").AddComponent<MapCustomEntity>();
        marker.transform.SetParent(OverLayerParent, false);
        var graphic = marker.gameObject.AddComponent<SpriteRenderer>();
        graphic.sprite = sprite;
        graphic.color = color;
        marker.Parent = parent;
        CustomPositionSet(marker.transform, parent);
        return marker;
    }
}
