// Stand-in for the game's EnemyThinManAnim: the Thin Man's visuals, rig bones, renderers and face light.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class EnemyThinManAnim : MonoBehaviour
{
    public EnemyThinMan controller;
    public GameObject mesh;
    public MeshRenderer[] renderers;
    public Transform head;
    public Light faceLight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        renderers = mesh ? mesh.GetComponentsInChildren<MeshRenderer>(true) : new MeshRenderer[0];
        head = mesh ? mesh.transform.Find("Thin man body/Thin man head") : null;
        var light = transform.Find("Light - Face");
        faceLight = light ? light.GetComponent<Light>() : null;
    }

    private void Update()
    {
        if (head && controller) head.localRotation = Quaternion.Euler(-20f * controller.tentacleLerp, 10f * Mathf.Sin(Time.time), 0f);
    }
}
