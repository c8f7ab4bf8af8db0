// Stand-in for the game's EnemyRigidbody: the enemy's physical body, its velocity and frozen flag.
using UnityEngine;

public partial class EnemyRigidbody : MonoBehaviour
{
    public Rigidbody rb;
    public bool frozen;
    public Vector3 velocity;
    private Vector3 lastPosition;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        lastPosition = transform.position;
    }

    private void Update()
    {
        var position = transform.position;
        velocity = frozen || Time.deltaTime <= 0f ? Vector3.zero : (position - lastPosition) / Time.deltaTime;
        lastPosition = position;
    }
}
