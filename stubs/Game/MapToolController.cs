// Stand-in for the game's MapToolController: the handheld map device, its display, LED and held state.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class MapToolController : MonoBehaviour
{
    public PlayerAvatar PlayerAvatar;
    public Transform VisualTransform;
    public MeshRenderer DisplayMesh;
    public Material DisplayMaterial;
    public MeshRenderer MainUnitMesh;
    public MeshRenderer StickMesh;
    public MeshRenderer ledMesh;
    public Transform LocalShadowsParent;
    public Transform displaySpringTransform;
    public bool Active;
    public bool HoldInput;
    public Color ledColor = new Color(0.2f, 1f, 0.3f, 1f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (!PlayerAvatar) PlayerAvatar = GetComponentInParent<PlayerAvatar>();
        if (PlayerAvatar) PlayerAvatar.mapToolController = this;
        if (DisplayMesh && DisplayMaterial) DisplayMesh.sharedMaterial = DisplayMaterial;
        VisualTransform.gameObject.SetActive(false);
        SetLed();
    }

    private void Update()
    {
        bool held = HoldInput || Input.GetKey(KeyCode.Tab);
        if (held != Active) SetHeld(held);
    }

    public void SetHeld(bool held)
    {
        Active = held;
        VisualTransform.gameObject.SetActive(held);
        if (Map.Instance) Map.Instance.ActiveSet(held);
        SetLed();
    }

    private void SetLed()
    {
        if (ledMesh && ledMesh.sharedMaterial) ledMesh.sharedMaterial.SetColor("_EmissionColor", Active ? ledColor : Color.black);
    }
}
