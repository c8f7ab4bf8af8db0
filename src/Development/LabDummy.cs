/*
 * Builds a stationary test target that carries the game's enemy health and enemy components, so
 * damage sources treat it as an enemy, and shows its hits, last damage, total damage and
 * physics-object impacts on a text readout. While in the lab map, the prefix on EnemyHealth.Hurt
 * sends damage for any object with a LabDummy to Hit and skips the original method. The postfix on
 * HurtCollider.EnemyHurt records non-damaging hits as zero-damage hits. Every recorded change
 * rewrites the readout, and Update flashes the material white for 0.18 seconds afterwards.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace BribeZa.Development;

internal sealed class LabDummy : MonoBehaviour
{
    internal Enemy Target;
    internal int Hits;
    internal int LastDamage;
    internal int Impacts;
    internal long TotalDamage;
    internal TMP_Text Readout;
    Material material;
    float flashUntil;

    /// <summary>
    /// Call once after adding the component. The health component is added disabled, with 1000
    /// health and no valuable spawn, and its four events get fresh empty instances.
    /// </summary>
    internal void Build(Material surface, TMP_Text readout)
    {
        material = surface;
        Readout = readout;
        var center = new GameObject("Dummy aim center");
        center.transform.SetParent(transform, false);
        // The aim point sits 1.6 units above the root and serves as both the center and the kill
        // look-at transform.
        center.transform.localPosition = Vector3.up * 1.6f;
        var health = gameObject.AddComponent<EnemyHealth>();
        health.health = 1000;
        health.spawnValuable = false;
        health.enabled = false;
        health.onHurt = new();
        health.onDeathStart = new();
        health.onDeath = new();
        health.onObjectHurt = new();
        Target = gameObject.AddComponent<Enemy>();
        Target.CenterTransform = center.transform;
        Target.KillLookAtTransform = center.transform;
        Reset();
    }

    internal void Hit(int damage)
    {
        Hits++;
        // Negative damage is clamped, so Hit(-5) records Last 0 and adds nothing to the total.
        LastDamage = Mathf.Max(0, damage);
        TotalDamage += LastDamage;
        flashUntil = Time.time + .18f;
        Refresh();
    }

    internal void Reset()
    {
        Hits = LastDamage = Impacts = 0;
        TotalDamage = 0;
        Refresh();
    }

    void Refresh()
    {
        if (Readout)
            Readout.text = $"TEST DUMMY\nHits: {Hits}   Last: {LastDamage}\nDamage: {TotalDamage}   Impacts: {Impacts}\nF10 → Reset test dummy";
    }

    void Update()
    {
        if (material)
            material.color = Time.time < flashUntil ? Color.white : new(.55f, .1f, .8f);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Counts only collisions with something that has a PhysGrabObject in its parent chain.
        // Impacts add no damage.
        if (!LabSession.InMap || !collision.collider.GetComponentInParent<PhysGrabObject>()) return;
        Impacts++;
        flashUntil = Time.time + .18f;
        Refresh();
    }
}

[HarmonyPatch(typeof(EnemyHealth), nameof(EnemyHealth.Hurt))]
internal static class LabDummyDamagePatch
{
    static bool Prefix(EnemyHealth __instance, int _damage)
    {
        if (!LabSession.InMap) return true;
        var dummy = __instance.GetComponent<LabDummy>();
        if (!dummy) return true;
        dummy.Hit(_damage);
        // Returning false skips the real Hurt, so the dummy's health never drops and it cannot
        // die.
        return false;
    }
}

[HarmonyPatch(typeof(HurtCollider), "EnemyHurt")]
internal static class LabDummyStatusHitPatch
{
    static void Postfix(HurtCollider __instance, Enemy _enemy, bool __result)
    {
        if (!LabSession.InMap || !__result || !_enemy) return;
        // Colliders with positive enemy damage or the kill flag are skipped. Only touches that
        // deal no damage count here, as zero-damage hits.
        if (__instance.enemyDamage > 0 || __instance.enemyKill) return;
        var dummy = _enemy.GetComponent<LabDummy>();
        if (dummy) dummy.Hit(0);
    }
}
