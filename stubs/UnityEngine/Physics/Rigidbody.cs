// Stand-in for the engine's Rigidbody: a plain state holder (no simulation); forces change the stored velocities.
using System;

namespace UnityEngine;

public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
[Flags]
public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

public partial class Rigidbody : Component
{
    public float mass = 1f, linearDamping, angularDamping = 0.05f;
    public bool useGravity = true, isKinematic, detectCollisions = true;
    public Vector3 linearVelocity, angularVelocity, centerOfMass;
    public RigidbodyConstraints constraints;
    public RigidbodyInterpolation interpolation;
    public CollisionDetectionMode collisionDetectionMode;
    bool sleeping;

    public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
    public float drag { get => linearDamping; set => linearDamping = value; }
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

    /// <summary>
    /// Moves the transform at once, while Unity applies the move at the next physics step.
    /// </summary>
    public void MovePosition(Vector3 position) => this.position = position;
    public void MoveRotation(Quaternion rot) => rotation = rot;
    public void Sleep() => sleeping = true;
    public void WakeUp() => sleeping = false;
    public bool IsSleeping() => sleeping;

    Vector3 Delta(Vector3 v, ForceMode mode) => mode switch
    {
        ForceMode.Force => v / mass * Time.fixedDeltaTime,
        ForceMode.Acceleration => v * Time.fixedDeltaTime,
        ForceMode.Impulse => v / mass,
        _ => v
    };
    /// <summary>
    /// Velocity changes at once here, while Unity applies forces during the next physics step.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) { linearVelocity += Delta(force, mode); sleeping = false; } }
    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) { angularVelocity += Delta(torque, mode); sleeping = false; } }
}
