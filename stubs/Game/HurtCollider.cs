// Stand-in for the game's HurtCollider: a hurt volume that, while active, hits the enemies overlapping its collider.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class HurtCollider : MonoBehaviour
{
    public bool enemyKill, enemyStun = true, playerLogic = true, physLogic = true;
    public int enemyDamage;
    public float enemyDamageCooldown = .25f, enemyStunTime = 2f;
    readonly Dictionary<Enemy, float> hitTimes = new Dictionary<Enemy, float>();

    void Update()
    {
        Collider own = GetComponent<Collider>();
        if (!own) return;
        Bounds bounds = own.bounds;
        foreach (Collider other in Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, LayerMask.GetMask("Enemy")))
        {
            Enemy enemy = other.GetComponentInParent<Enemy>();
            if (enemy) EnemyHurt(enemy);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool EnemyHurt(Enemy _enemy)
    {
        if (hitTimes.TryGetValue(_enemy, out float last) && Time.time < last + enemyDamageCooldown) return false;
        hitTimes[_enemy] = Time.time;
        if (enemyStun) _enemy.StunSet(enemyStunTime);
        EnemyHealth health = _enemy.GetComponent<EnemyHealth>();
        int damage = enemyKill && health ? health.health : enemyDamage;
        if (health && damage > 0) health.Hurt(damage, (_enemy.transform.position - transform.position).normalized);
        return true;
    }
}
