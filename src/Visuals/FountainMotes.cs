/*
 * Sprays small sphere-mesh particles from random points along a beam, at a rate that grows with
 * the beam's length. The first Emit builds a hidden child ParticleSystem whose own emission module
 * is off, so particles appear only through these manual Emit calls. A fractional counter carries
 * leftover emission from one frame to the next. Clear drops that counter and the live particles,
 * and Dispose destroys the child object and the generated mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BribeZa.Visuals;

internal sealed class FountainMotes
{
    private readonly System.Random random = new();
    private ParticleSystem particles;
    private Mesh mesh;
    private float emission;

    internal void Emit(Transform owner, Material material, Vector3 start, Vector3 forward, Vector3 up, float length)
    {
        if (!particles) Create(owner, material);
        // The rate per second is length × 9 clamped to 26–120, and frame time is capped at 0.1 s
        // so a hitch cannot release a burst. Example: length 2 gives 18, raised to 26; at 0.016 s
        // that adds about 0.42, so one mote every two or three frames.
        emission += Mathf.Min(Time.deltaTime, 0.1f) * Mathf.Clamp(length * 9f, 26f, 120f);
        var side = Vector3.Cross(up, forward);
        // Only whole units are spent here; the fraction stays in emission for the next frame.
        while (emission >= 1f)
        {
            emission--;
            var angle = Sample(0f, 6.28318548f);
            // If up and forward are perpendicular unit vectors, swirl is a unit direction around
            // the beam axis. It both offsets the spawn point and pushes the mote outward.
            var swirl = side * Mathf.Cos(angle) + up * Mathf.Sin(angle);
            particles.Emit(new ParticleSystem.EmitParams
            {
                position = start + forward * (length * Sample(0.04f, 0.96f)) + swirl * 0.08f,
                velocity = swirl * Sample(1.1f, 2.2f) + forward * Sample(0.05f, 0.3f),
                startLifetime = Sample(0.42f, 0.74f), startSize = Sample(0.07f, 0.15f),
                applyShapeToPosition = false
            }, 1);
        }
    }

    private float Sample(float min, float max) => Mathf.Lerp(min, max, (float)random.NextDouble());

    private void Create(Transform owner, Material material)
    {
        var holder = new GameObject("Dark Fountain motes") { layer = owner.gameObject.layer };
        holder.SetActive(false);
        holder.transform.SetParent(owner, false);
        particles = holder.AddComponent<ParticleSystem>();
        var main = particles.main;
        main.playOnAwake = false;
        // World space leaves spawned motes where they were emitted when the owner moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 128;
        var emission = particles.emission;
        emission.enabled = false;
        var shape = particles.shape;
        shape.enabled = false;
        var size = particles.sizeOverLifetime;
        size.enabled = true;
        // Motes keep full size until 35% of their lifetime, then ease down to zero at death.
        size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0.35f, 1f, 1f, 0f));
        var renderer = holder.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Mesh;
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        mesh = CreateMesh();
        renderer.mesh = mesh;
        holder.SetActive(true);
        particles.Play(false);
    }

    private static Mesh CreateMesh()
    {
        // Builds a UV sphere of radius 0.5 from 7 rings of 10 vertices, with each pole ring
        // collapsed to one point. Every UV is the same coordinate, so the whole mote samples a
        // single spot of the material's texture.
        const int slices = 10, stacks = 6;
        var vertices = new Vector3[(stacks + 1) * slices];
        var coordinates = new Vector2[vertices.Length];
        Array.Fill(coordinates, DarkFountainBeam.WhiteUv);
        var triangles = new List<int>(stacks * slices * 6);
        for (var stack = 0; stack <= stacks; stack++)
        {
            var latitude = Mathf.PI * (stack / (float)stacks - 0.5f);
            var ring = Mathf.Cos(latitude);
            for (var slice = 0; slice < slices; slice++)
            {
                var longitude = Mathf.PI * 2f * slice / slices;
                var index = stack * slices + slice;
                vertices[index] = 0.5f * new Vector3(ring * Mathf.Cos(longitude), Mathf.Sin(latitude), ring * Mathf.Sin(longitude));
                if (stack != stacks)
                {
                    // Wraps slice 9 back to 0 so the last quad closes the seam; the top ring adds
                    // no faces.
                    var next = stack * slices + (slice + 1) % slices;
                    DarkFountainBeam.AddFace(triangles, index, index + slices, next + slices, next);
                }
            }
        }
        var result = new Mesh { name = "Dark Fountain mote sphere", vertices = vertices, uv = coordinates };
        result.SetTriangles(triangles, 0);
        return result;
    }

    internal void Clear()
    {
        emission = 0f;
        if (particles) particles.Clear(false);
    }

    internal void Dispose()
    {
        if (particles) UnityEngine.Object.Destroy(particles.gameObject);
        if (mesh) UnityEngine.Object.Destroy(mesh);
    }
}
