// Stand-in for the game's Enemy: the enemy's central component, holding its stun state.
using UnityEngine;

public partial class Enemy : MonoBehaviour
{
    public float stunTimer;
    public Transform CenterTransform, KillLookAtTransform;
    public System.Collections.Generic.List<int> players = new System.Collections.Generic.List<int>();

    public void PlayerAdded(int photonID) { if (!players.Contains(photonID)) players.Add(photonID); }

    public bool IsStunned() => stunTimer > 0f;

    public void StunSet(float _time) => stunTimer = _time;

    private void Update()
    {
        if (stunTimer > 0f) stunTimer -= Time.deltaTime;
    }
}
