// Stand-in for the game's PhysGrabObject: the grab state of a physics object.
using System.Collections.Generic;
using UnityEngine;

public partial class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;
    public bool grabbedLocal;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public bool dead;
    public Rigidbody rb;
    public float indestructibleTimer;

    private void Awake() => rb = GetComponent<Rigidbody>();

    private void Update() { if (indestructibleTimer > 0f) indestructibleTimer -= Time.deltaTime; }

    public void GrabStarted(PhysGrabber grabber)
    {
        if (!playerGrabbing.Contains(grabber)) playerGrabbing.Add(grabber);
        grabbed = true;
        grabbedLocal |= grabber.isLocal;
    }

    public void GrabEnded(PhysGrabber grabber)
    {
        playerGrabbing.Remove(grabber);
        grabbed = playerGrabbing.Count > 0;
        grabbedLocal = playerGrabbing.Exists(g => g && g.isLocal);
    }

    public void OverrideIndestructible(float time) => indestructibleTimer = time;

    public void DestroyPhysGrabObject()
    {
        dead = true;
        Destroy(gameObject);
    }
}
