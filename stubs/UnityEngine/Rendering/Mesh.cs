// Stand-in for UnityEngine's Mesh, MeshFilter and CombineInstance (UnityEngine.CoreModule): the mesh
// keeps its data (vertices, triangles, normals, uv, bounds); CombineMeshes concatenates the instances'
// vertices (moved by their matrices) and triangles.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public struct CombineInstance
{
    public Mesh mesh { get; set; }
    public Matrix4x4 transform { get; set; }
}

public class Mesh : Object
{
    private Vector3[] _vertices = Array.Empty<Vector3>();
    private Vector3[] _normals = Array.Empty<Vector3>();
    private Vector2[] _uv = Array.Empty<Vector2>();
    private int[] _triangles = Array.Empty<int>();

    public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
    public Bounds bounds { get; set; }
    public int vertexCount => _vertices.Length;

    /// <summary>Copies in and out, as Unity's arrays are; setting the vertices recalculates the bounds.</summary>
    public Vector3[] vertices
    {
        get => (Vector3[])_vertices.Clone();
        set
        {
            _vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>();
            RecalculateBounds();
        }
    }

    public void RecalculateBounds()
    {
        if (_vertices.Length == 0)
        {
            bounds = default;
            return;
        }

        var b = new Bounds(_vertices[0], Vector3.zero);
        foreach (Vector3 v in _vertices)
        {
            b.Encapsulate(v);
        }

        bounds = b;
    }

    /// <summary>
    /// mergeSubMeshes and hasLightmapData are ignored, so the result is always one triangle list,
    /// whereas Unity with mergeSubMeshes false keeps one submesh per instance.
    /// </summary>
    public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
    {
        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uv = new List<Vector2>();
        var triangles = new List<int>();
        foreach (CombineInstance instance in combine)
        {
            Mesh mesh = instance.mesh;
            if (mesh == null)
            {
                continue;
            }

            Matrix4x4 m = useMatrices ? instance.transform : Matrix4x4.identity;
            int offset = vertices.Count;
            foreach (Vector3 v in mesh._vertices)
            {
                vertices.Add(m.MultiplyPoint3x4(v));
            }

            foreach (Vector3 n in mesh._normals)
            {
                normals.Add(m.MultiplyVector(n).normalized);
            }

            uv.AddRange(mesh._uv);
            foreach (int t in mesh._triangles)
            {
                triangles.Add(t + offset);
            }
        }

        _vertices = vertices.ToArray();
        _normals = normals.Count == vertices.Count ? normals.ToArray() : Array.Empty<Vector3>();
        _uv = uv.Count == vertices.Count ? uv.ToArray() : Array.Empty<Vector2>();
        _triangles = triangles.ToArray();
        RecalculateBounds();
    }
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}
