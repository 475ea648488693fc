// Stand-in for UnityEngine's Renderer, MeshRenderer and SkinnedMeshRenderer (UnityEngine.CoreModule):
// keeps its materials and settings; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled = true;
    public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    public bool receiveShadows = true;
    private Material[] _sharedMaterials = Array.Empty<Material>();

    public Material sharedMaterial
    {
        get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
        set
        {
            if (_sharedMaterials.Length == 0)
            {
                _sharedMaterials = new Material[1];
            }

            _sharedMaterials[0] = value;
        }
    }

    /// <summary>World bounds: the MeshFilter's mesh bounds placed by the transform, else a point at the position.</summary>
    public virtual Bounds bounds
    {
        get
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            return mesh != null ? Collider.ToWorld(transform, mesh.bounds.center, mesh.bounds.size) : new Bounds(transform.position, Vector3.zero);
        }
    }
}

public class MeshRenderer : Renderer
{
}

public class SkinnedMeshRenderer : Renderer
{
    public Mesh sharedMesh;

    public override Bounds bounds =>
        sharedMesh != null ? Collider.ToWorld(transform, sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds;
}
