// Stand-in for the game's PlayerHealth: health points, healing, hurting and invincibility.
using UnityEngine;

public partial class PlayerHealth : MonoBehaviour
{
    public int health = 100;
    public int maxHealth = 100;
    public float invincibleTimer;

    private void Update() { if (invincibleTimer > 0f) invincibleTimer -= Time.deltaTime; }

    public void InvincibleSet(float time) => invincibleTimer = Mathf.Max(invincibleTimer, time);

    public void Heal(int healAmount, bool effect = true) => health = Mathf.Min(maxHealth, health + healAmount);

    public void Hurt(int damage, bool savingGrace)
    {
        if (invincibleTimer > 0f) return;
        health = Mathf.Max(savingGrace && health > 1 ? 1 : 0, health - damage);
    }
}
