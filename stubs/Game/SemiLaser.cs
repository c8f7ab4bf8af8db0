// Stand-in for the game's SemiLaser: a beam that LaserActive switches on for a moment, with its lines, lights and impact.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class SemiLaser : MonoBehaviour
{
    public GameObject enableLaser;
    public Transform hitTransform, shootTransform, graceTransform, hitParticlesTransform;
    public Light laserSpotLight;
    public float beamThickness = 0.5f;
    public Sound soundLaserLoop, soundLaserStart, soundLaserStartGlobal, soundLaserStop, soundLaserStopGlobal;
    private Vector3 endPosition;
    private bool isHitting, isActive;
    private float activeTimer;
    private List<LineRenderer> lineRenderers = new List<LineRenderer>();
    private List<Light> pointLights = new List<Light>();
    private List<MeshRenderer> hitMeshRenderers = new List<MeshRenderer>();
    private Light hitLight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        lineRenderers.AddRange(enableLaser.GetComponentsInChildren<LineRenderer>(true));
        pointLights.AddRange(enableLaser.GetComponentsInChildren<Light>(true));
        if (hitTransform)
        {
            hitMeshRenderers.AddRange(hitTransform.GetComponentsInChildren<MeshRenderer>(true));
            hitLight = hitTransform.GetComponentInChildren<Light>(true);
        }
        Switch(false);
    }

    public void LaserActive(Vector3 _startPosition, Vector3 _endPosition, bool _isHitting, float _width = 1f, float _range = 10f, float _damage = -1f)
    {
        if (!isActive) { soundLaserStart?.Play(transform.position); soundLaserStartGlobal?.Play(transform.position); }
        isActive = true;
        isHitting = _isHitting;
        endPosition = _endPosition;
        activeTimer = 0.1f;
        if (!enableLaser.activeSelf) enableLaser.SetActive(true);
        foreach (var line in lineRenderers)
        {
            line.positionCount = 2;
            line.SetPosition(0, _startPosition);
            line.SetPosition(1, _endPosition);
        }
        if (shootTransform) shootTransform.position = _startPosition;
        if (laserSpotLight) laserSpotLight.transform.position = _endPosition;
        if (!hitTransform) return;
        hitTransform.position = _endPosition;
        if (hitTransform.gameObject.activeSelf != _isHitting) hitTransform.gameObject.SetActive(_isHitting);
    }

    private void Switch(bool on)
    {
        isActive = on;
        if (!on) isHitting = false;
        if (enableLaser.activeSelf != on) enableLaser.SetActive(on);
        if (hitTransform && hitTransform.gameObject.activeSelf && !on) hitTransform.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (isActive && (activeTimer -= Time.deltaTime) <= 0f)
        {
            Switch(false);
            soundLaserStop?.Play(transform.position);
            soundLaserStopGlobal?.Play(transform.position);
        }
        if (soundLaserLoop != null && soundLaserLoop.Source) soundLaserLoop.PlayLoop(isActive, 2f, 2f, 1f, 1f);
    }
}
