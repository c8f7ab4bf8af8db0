// Stand-in for the game's EnemyHealth: health lowered by Hurt and raised by Heal or OnSpawn, with hurt and death events; death despawns the enemy.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

public partial class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    private int healthCurrent = 100;
    public bool spawnValuable = true;
    public bool dead;
    public UnityEvent onHurt = new UnityEvent(), onDeathStart = new UnityEvent(), onDeath = new UnityEvent(), onObjectHurt = new UnityEvent();
    private List<Material> instancedMaterials = new List<Material>();
    private float damageResistance, damageResistanceTimer;

    private void Awake()
    {
        healthCurrent = health;
        var root = transform.parent ? transform.parent : transform;
        foreach (var renderer in root.GetComponentsInChildren<MeshRenderer>(true))
        {
            if (!renderer.sharedMaterial) continue;
            var material = new Material(renderer.sharedMaterial) { name = renderer.sharedMaterial.name + " (Instance)" };
            renderer.sharedMaterial = material;
            instancedMaterials.Add(material);
        }
    }

    private void Update()
    {
        if (damageResistanceTimer > 0f && (damageResistanceTimer -= Time.deltaTime) <= 0f) damageResistance = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawn() { healthCurrent = health; dead = false; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hurt(int _damage, Vector3 _hurtDirection)
    {
        if (dead) return;
        healthCurrent -= Mathf.RoundToInt(_damage * (1f - damageResistance));
        onHurt.Invoke();
        if (healthCurrent > 0) return;
        healthCurrent = 0;
        dead = true;
        onDeathStart.Invoke();
        onDeath.Invoke();
        var parent = GetComponentInParent<EnemyParent>();
        if (parent) parent.Despawn();
    }

    public void Heal(int _healAmount)
    {
        if (!dead) healthCurrent = Mathf.Min(health, healthCurrent + _healAmount);
    }

    public void OverrideDamageResistance(float _resistance, float _time)
    {
        damageResistance = _time > 0f ? _resistance : 0f;
        damageResistanceTimer = _time;
    }
}
