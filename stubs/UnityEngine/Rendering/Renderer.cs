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
    public int sortingOrder;
    public int sortingLayerID;
    private Material[] _sharedMaterials = Array.Empty<Material>();
    private bool _instanced;

    public bool isVisible => enabled && gameObject.activeInHierarchy;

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

    public Material[] sharedMaterials
    {
        get => (Material[])_sharedMaterials.Clone();
        set => _sharedMaterials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
    }

    /// <summary>The renderer's own copies of its materials, made on first use, as Unity does.</summary>
    public Material material
    {
        get => materials.Length > 0 ? _sharedMaterials[0] : null;
        set => sharedMaterial = value;
    }

    public Material[] materials
    {
        get
        {
            if (!_instanced)
            {
                _instanced = true;
                _sharedMaterials = Array.ConvertAll(_sharedMaterials, m => m != null ? new Material(m) : null);
            }

            return (Material[])_sharedMaterials.Clone();
        }
        set => sharedMaterials = value;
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

    public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_block);
    public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyFrom(properties);
    private readonly MaterialPropertyBlock _block = new();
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
