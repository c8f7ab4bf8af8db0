/*
 * Reads a binary mesh file into a Unity mesh, checking every field and throwing
 * InvalidDataException on any mismatch. The file holds a 12-byte header of signature, vertex count
 * and index count. This is followed by 32-byte vertex records of eight floats (position, normal,
 * UV) and 4-byte triangle indices.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace BribeZa.Visuals
{
    internal static class Vbr2Mesh
    {
        internal static Mesh Read(string path, string name)
        {
            using var reader = new BinaryReader(File.OpenRead(path));
            if (reader.ReadUInt32() != 0x32524256) throw new InvalidDataException("Invalid VBR2 mesh header.");
            var vertexCount = reader.ReadInt32();
            var indexCount = reader.ReadInt32();
            // Sizes are computed in long so large counts can't overflow. For example, 3 vertices
            // and 3 indices need exactly 12 + 96 + 12 = 120 bytes.
            if (vertexCount < 3 || vertexCount > 500000 || indexCount < 3 || indexCount > 3000000 || indexCount % 3 != 0 ||
                reader.BaseStream.Length != 12L + vertexCount * 32L + indexCount * 4L)
                throw new InvalidDataException("Invalid VBR2 mesh length.");
            var vertices = new Vector3[vertexCount];
            var normals = new Vector3[vertexCount];
            var coordinates = new Vector2[vertexCount];
            for (var i = 0; i < vertexCount; i++)
            {
                vertices[i] = new Vector3(Read(reader), Read(reader), Read(reader));
                normals[i] = new Vector3(Read(reader), Read(reader), Read(reader));
                coordinates[i] = new Vector2(Read(reader), Read(reader));
                // Normals must be near unit length, with a squared length between 0.9 and 1.1.
                if (normals[i].sqrMagnitude < 0.9f || normals[i].sqrMagnitude > 1.1f)
                    throw new InvalidDataException("Invalid VBR2 mesh normal.");
            }
            var triangles = new int[indexCount];
            for (var i = 0; i < triangles.Length; i++)
            {
                triangles[i] = reader.ReadInt32();
                if (triangles[i] < 0 || triangles[i] >= vertexCount) throw new InvalidDataException("Invalid VBR2 mesh index.");
            }
            var mesh = new Mesh
            {
                name = name, indexFormat = IndexFormat.UInt32,
                vertices = vertices, normals = normals, uv = coordinates, triangles = triangles
            };
            mesh.RecalculateBounds();
            // Tangents are rebuilt from the normals and UVs just assigned.
            mesh.RecalculateTangents();
            return mesh;
        }

        private static float Read(BinaryReader reader)
        {
            var value = reader.ReadSingle();
            // NaN and infinity are rejected for every float, including the normals and UVs.
            if (!float.IsFinite(value)) throw new InvalidDataException("Non-finite VBR2 vertex.");
            return value;
        }
    }
}
