/*
 * Draws a flat, translucent quad under the placement ghost; PlaceablePlacementSystem sizes and
 * positions it each frame and tints it with validColor or invalidColor. Initialize must run after
 * AddComponent and before the setters, which do nothing until it has created the quad and its
 * material. Each component creates its own material and destroys it with itself.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Game.Placeables
{
    /// <summary>
    /// Полупрозрачная подсветка размера footprint под призраком,
    /// чтобы игроку было понятно, куда именно ляжет предмет. Цвет зависит от
    /// того, можно ли поставить в данный момент.
    /// </summary>
    public sealed class PlaceablePreviewView : MonoBehaviour
    {
        [SerializeField] private Color validColor = new Color(0.2f, 0.9f, 0.2f, 0.6f);
        [SerializeField] private Color invalidColor = new Color(0.9f, 0.2f, 0.2f, 0.6f);

        private Transform _footprint;
        private MeshRenderer _renderer;
        private Material _material;

        public void Initialize()
        {
            GameObject footprintObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
            footprintObject.name = "Footprint";
            footprintObject.transform.SetParent(transform, false);
            // A quad is built in its XY plane; turning it 90 degrees about X lays it flat, so its
            // local X and Y scale map to world X and Z.
            footprintObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            _footprint = footprintObject.transform;

            // CreatePrimitive gives the quad a collider. It is removed because the ghost's
            // colliders were disabled before this component was added, and this one would
            // otherwise be hit by the placement raycast and overlap test.
            Collider col = footprintObject.GetComponent<Collider>();
            if (col != null)
            {
                Destroy(col);
            }

            _renderer = footprintObject.GetComponent<MeshRenderer>();

            // Shader.Find returns null for a missing shader, so the first of these three found in
            // the build is used.
            Shader shader = Shader.Find("Universal Render Pipeline/Unlit")
                            ?? Shader.Find("Universal Render Pipeline/Lit")
                            ?? Shader.Find("Standard");

            _material = new Material(shader);
            ConfigureTransparent(_material);
            _renderer.sharedMaterial = _material;
            // Shadows are off, so the overlay neither casts nor receives them.
            _renderer.shadowCastingMode = ShadowCastingMode.Off;
            _renderer.receiveShadows = false;
        }

        public void SetFootprintSize(Vector2 size)
        {
            if (_renderer == null)
            {
                return;
            }

            // Size X and Y map to the box's world X and Z extents because the quad is turned flat.
            _footprint.localScale = new Vector3(size.x, size.y, 1f);
        }

        public void SetFootprintLocalPosition(Vector3 localPosition)
        {
            if (_footprint == null)
            {
                return;
            }

            _footprint.localPosition = localPosition;
        }

        public void SetValid(bool isValid)
        {
            if (_material == null)
            {
                return;
            }

            // Both colours carry 0.6 alpha, so with the transparent setup the ground shows
            // through.
            _material.color = isValid ? validColor : invalidColor;
        }

        /// <summary>
        /// Sets SrcAlpha/OneMinusSrcAlpha blending with depth writes off for either shader family.
        /// The Standard path sets its blend mode and keywords and returns. The URP path writes only
        /// the properties the shader has, so it serves both Unlit and Lit.
        /// </summary>
        private static void ConfigureTransparent(Material material)
        {
            if (material == null)
            {
                return;
            }

            material.renderQueue = (int)RenderQueue.Transparent;

            if (material.HasProperty("_ZWrite"))
            {
                material.SetFloat("_ZWrite", 0f);
            }

            if (material.shader != null && material.shader.name == "Standard")
            {
                material.SetFloat("_Mode", 3f);
                material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);

                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                return;
            }

            if (material.HasProperty("_Surface"))
            {
                material.SetFloat("_Surface", 1f);
            }

            if (material.HasProperty("_AlphaClip"))
            {
                material.SetFloat("_AlphaClip", 0f);
            }

            if (material.HasProperty("_Blend"))
            {
                material.SetFloat("_Blend", 0f);
            }

            if (material.HasProperty("_SrcBlend"))
            {
                material.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
            }

            if (material.HasProperty("_DstBlend"))
            {
                material.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
            }

            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.DisableKeyword("_SURFACE_TYPE_OPAQUE");
        }

        /// <summary>
        /// A material made with new Material is not freed with its GameObject, so it is destroyed
        /// explicitly.
        /// </summary>
        private void OnDestroy()
        {
            if (_material != null)
            {
                Destroy(_material);
            }
        }
    }
}
