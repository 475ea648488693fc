/*
 * Defines a placement area from the BoxColliders on this object and its children, inactive ones
 * included, and tests points against their horizontal footprint. In play mode it also builds a
 * flat translucent quad at the bottom face of each trigger collider, all sharing one generated
 * material. The quads start hidden, and SetVisualActive shows or hides them. Awake, OnValidate and
 * OnDestroy drive collecting, rebuilding and cleanup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Placeables
{
    public sealed class PlaceableZone : MonoBehaviour
    {
        private const string VisualPlaneName = "PlaceableZoneVisual";

        [SerializeField] private LayerMask groundMask = ~0;
        [SerializeField] private LayerMask blockersMask = ~0;
        /// <summary>
        /// Added to each collider's half size on X and Z in the collider's local units, so the
        /// transform's scale scales it too.
        /// </summary>
        [SerializeField] private float extraBoundsPadding = 0.05f;

        [Header("Preview zone visual")]
        [SerializeField] private bool showPreviewVisual = true;
        [SerializeField] private Color previewVisualColor = new Color(0.2f, 0.9f, 0.2f, 0.15f);
        [SerializeField] private float previewVisualYOffset = 0.02f;

        private readonly List<BoxCollider> _colliders = new();
        private readonly List<GameObject> _visualPlanes = new();
        private Material _visualMaterial;
        private bool _visualActive;

        public LayerMask GroundMask => groundMask;
        public LayerMask BlockersMask => blockersMask;
        public float ExtraBoundsPadding => extraBoundsPadding;

        private void Awake()
        {
            CollectColliders();

            if (Application.isPlaying)
            {
                RebuildVisual();
                SetVisualActive(false);
            }
        }

        private void OnValidate()
        {
            // Re-collecting here keeps the list current after inspector edits. In play mode the
            // quads are also rebuilt, and the current visibility and color are reapplied.
            CollectColliders();

            if (!Application.isPlaying)
            {
                return;
            }

            RebuildVisual();
            ApplyVisualState();
        }

        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                ClearVisual(false);
            }
        }

        public void SetVisualActive(bool active)
        {
            _visualActive = active;
            ApplyVisualState();
        }

        public bool ContainsPointXZ(Vector3 worldPoint)
        {
            for (var i = 0; i < _colliders.Count; i++)
            {
                var col = _colliders[i];
                if (col == null)
                {
                    continue;
                }

                // Every collected collider counts here, trigger or not, while only triggers get a
                // quad.
                if (IsPointInsideColliderXZ(col, worldPoint, extraBoundsPadding))
                {
                    return true;
                }
            }

            return false;
        }

        private void CollectColliders()
        {
            _colliders.Clear();
            GetComponentsInChildren(true, _colliders);
        }

        private void RebuildVisual()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Old quads and the material are destroyed first, so repeated rebuilds do not pile up
            // planes.
            ClearVisual(false);

            if (!showPreviewVisual)
            {
                return;
            }

            EnsureMaterial();

            for (var i = 0; i < _colliders.Count; i++)
            {
                var col = _colliders[i];
                if (col == null || !col.isTrigger)
                {
                    continue;
                }

                var planeGo = GameObject.CreatePrimitive(PrimitiveType.Quad);
                planeGo.name = VisualPlaneName;
                planeGo.transform.SetParent(col.transform, false);

                // Turning the quad 90 degrees about X lays it flat in the collider's XZ plane,
                // facing up.
                planeGo.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);

                var center = col.center;
                var size = col.size;
                // The offset is divided by the world Y scale so it comes out as
                // previewVisualYOffset in world units: 0.02 with a Y scale of 2 becomes 0.01
                // locally. A near-zero scale gets no offset instead of a division by almost
                // nothing.
                var yVisualOffset = Mathf.Abs(col.transform.lossyScale.y) > 0.0001f
                    ? previewVisualYOffset / col.transform.lossyScale.y
                    : 0f;
                planeGo.transform.localPosition = new Vector3(center.x, center.y - (size.y * 0.5f) + yVisualOffset, center.z);
                // The quad is 1 by 1, so scaling it by size.x and size.z matches the box
                // footprint. After the rotation, the quad's local Y lies along the collider's Z.
                planeGo.transform.localScale = new Vector3(size.x, size.z, 1f);

                var itsCollider = planeGo.GetComponent<Collider>();
                if (itsCollider != null)
                {
                    // The primitive comes with its own collider. Removing it keeps the plane out
                    // of physics queries and trigger events.
                    Destroy(itsCollider);
                }

                var meshRenderer = planeGo.GetComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = _visualMaterial;
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshRenderer.receiveShadows = false;

                _visualPlanes.Add(planeGo);
            }
        }

        private void ApplyVisualState()
        {
            // Planes show only while the preview is enabled and the last SetVisualActive call
            // passed true. The color is pushed on every call, so inspector changes appear.
            var isVisible = showPreviewVisual && _visualActive && _visualPlanes.Count > 0;

            for (var i = 0; i < _visualPlanes.Count; i++)
            {
                var plane = _visualPlanes[i];
                if (plane != null)
                {
                    plane.SetActive(isVisible);
                }
            }

            if (_visualMaterial != null)
            {
                _visualMaterial.color = previewVisualColor;
            }
        }

        private void EnsureMaterial()
        {
            if (_visualMaterial != null)
            {
                return;
            }

            // Shader.Find returns null for a missing shader, so the first of the three that is
            // available is used.
            var shader = Shader.Find("Universal Render Pipeline/Unlit")
                         ?? Shader.Find("Universal Render Pipeline/Lit")
                         ?? Shader.Find("Standard");

            _visualMaterial = new Material(shader);
            ConfigureTransparent(_visualMaterial);
            _visualMaterial.color = previewVisualColor;
        }

        private void ClearVisual(bool immediate)
        {
            for (var i = 0; i < _visualPlanes.Count; i++)
            {
                if (_visualPlanes[i] != null)
                {
                    // Destroy is deferred to the end of the frame, but the list is emptied at once
                    // so new planes can be added in the same frame.
                    Destroy(_visualPlanes[i]);
                }
            }

            _visualPlanes.Clear();

            if (_visualMaterial != null)
            {
                Destroy(_visualMaterial);
            }

            _visualMaterial = null;
        }

        private static void ConfigureTransparent(Material material)
        {
            if (material == null)
            {
                return;
            }

            // In the transparent queue with depth writes off, the quads blend over the scene
            // without blocking depth for later draws.
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;

            if (material.HasProperty("_ZWrite"))
            {
                material.SetFloat("_ZWrite", 0f);
            }

            // The Standard shader takes its blend settings and keywords directly and returns
            // early. Other shaders get only the properties they expose, plus the transparent
            // surface keywords.
            if (material.shader != null && material.shader.name == "Standard")
            {
                material.SetFloat("_Mode", 3f);
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                return;
            }

            if (material.HasProperty("_Surface"))
            {
                material.SetFloat("_Surface", 1f); // Transparent
            }

            if (material.HasProperty("_AlphaClip"))
            {
                material.SetFloat("_AlphaClip", 0f);
            }

            if (material.HasProperty("_Blend"))
            {
                material.SetFloat("_Blend", 0f); // Alpha
            }

            if (material.HasProperty("_SrcBlend"))
            {
                material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            }

            if (material.HasProperty("_DstBlend"))
            {
                material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            }

            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.DisableKeyword("_SURFACE_TYPE_OPAQUE");
        }

        private static bool IsPointInsideColliderXZ(BoxCollider col, Vector3 worldPoint, float padding)
        {
            // The point is moved into the collider's local space, so rotation and scale are taken
            // into account, and Y is ignored. Example: size.x 4 and padding 0.05 give a half width
            // of 2.05, so local x 2.03 is inside.
            var local = col.transform.InverseTransformPoint(worldPoint) - col.center;

            var halfSize = col.size * 0.5f;
            halfSize.x += padding;
            halfSize.z += padding;

            return Mathf.Abs(local.x) <= halfSize.x && Mathf.Abs(local.z) <= halfSize.z;
        }

    }
}
