// Stand-in for the game's Arctic Phone valuable: while it rings, its mesh glows through its own material and vibrates.
using UnityEngine;

public partial class ValuablePhone : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    public bool ringing;
    public float ringTimer;

    private void Awake() => meshRenderer = transform.Find("Object/Mesh").GetComponent<MeshRenderer>();

    public void Ring(float time = 3f)
    {
        ringing = true;
        ringTimer = time;
    }

    private void Update()
    {
        if (!ringing) return;
        ringTimer -= Time.deltaTime;
        if (ringTimer <= 0f) ringing = false;
        var material = meshRenderer.material;
        if (ringing) material.EnableKeyword("_EMISSION"); else material.DisableKeyword("_EMISSION");
        material.SetColor("_EmissionColor", ringing ? Color.white * (0.5f + 0.5f * Mathf.Sin(Time.time * 20f)) : Color.black);
        meshRenderer.transform.localPosition = ringing ? new Vector3(Mathf.Sin(Time.time * 90f), 0f, Mathf.Cos(Time.time * 70f)) * 0.003f : Vector3.zero;
    }
}
